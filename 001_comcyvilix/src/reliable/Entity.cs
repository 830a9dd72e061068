/*
 * Keeps a fixed-size ring of packets indexed by sequence number, covering the window from
 * _trailingSeqNo to _trailingSeqNo + _maxCacheSize - 1. _startPos is the array slot that holds
 * _trailingSeqNo, so a number's slot is its offset from _trailingSeqNo added to _startPos and
 * wrapped by getPos. updateCache and getPack use this mapping to store and read packets.
 * updateWindow and moveWindowLeft slide the window by changing _trailingSeqNo and _startPos
 * together, holding the _window lock.
 */
namespace com.cyvilix.reliable
{
	using com.cyvilix.common;
	using System;
	
	public class Entity
	{
		public uint _maxCacheSize;
		public CyviLixPacket[] _cache;
		public uint _seqNo;
		public uint _startPos;
		public uint _trailingSeqNo;
		/// <summary>
		/// Until the first packet arrives, the window is not anchored; updateCache then moves
		/// _trailingSeqNo to that packet's number.
		/// </summary>
		public bool _touched;
		public ushort _id;
		/// <summary>
		/// Lock object for cache updates and window moves; it is pulsed on each step of a window
		/// slide.
		/// </summary>
		public System.Object _window = new System.Object();
		
		public Entity(ushort id, uint cacheSize, uint seqNo)
		{
			init(id, cacheSize, seqNo);
		}
		
		
		public void  init(ushort id, uint cacheSize, uint seqNo)
		{
			_id = id;
			_maxCacheSize = cacheSize;
			_cache = new CyviLixPacket[_maxCacheSize];
			_seqNo = seqNo;
			// The window starts just after the given sequence number.
			_trailingSeqNo = seqNo + 1;
			if (com.cyvilix.reliable.EndPoint.debug)
				Log.Message("Entity.java: Entity Created with ID: " + _id);
			_touched = false;
			_startPos = 0;
		}
		
		
		public Entity()
		{
			init(UUID.nextAsShort(), 128, 0);
		}
		
		
		public uint getSeqNo()
		{
			return _seqNo;
		}
		
		
		/// <summary>
		/// Stores a packet in the slot that matches its sequence number. Returns false when the
		/// number lies at or beyond _trailingSeqNo + _maxCacheSize. A number below _trailingSeqNo
		/// has been slid past: it is not stored, and true is returned.
		/// </summary>
		public bool updateCache(CyviLixPacket mPack)
		{
			uint seqNo = mPack._seqNo;
			lock(_window) {
				if (!_touched) {
					_trailingSeqNo = seqNo;
					_touched = true;
				}
				if (seqNo >= _trailingSeqNo + _maxCacheSize) return false;
				// Its slot now belongs to a newer number.
				if (seqNo < _trailingSeqNo) return true;
				
				// Example: with 128 slots, _trailingSeqNo 10 and _startPos 120, number 15 maps to
				// 125, and number 20 maps to 130 % 128 = 2.
				uint pos = getPos(seqNo - _trailingSeqNo + _startPos);
				if (pos < 0 || pos >= _maxCacheSize) {
					throw new CyviLixRMException("Array out of bounds. CyviLixError: EN1001");
				}
				_cache[getPos(seqNo - _trailingSeqNo + _startPos)] = mPack;
			}
			return true;
		}
		
		
		public CyviLixPacket getPack(uint seqNo)
		{
			if (seqNo - _trailingSeqNo < 0 || seqNo - _trailingSeqNo + 1 > _maxCacheSize)
				return null;
			
			CyviLixPacket mPack = _cache[getPos(seqNo - _trailingSeqNo + _startPos)];
			if (mPack != null && mPack._seqNo == seqNo)
				return mPack;
			return null;
		}
		
		
		/// <summary>
		/// Wraps an offset from slot 0 into the array with a modulo.
		/// </summary>
		public uint getPos(uint i)
		{
			if (i >= _maxCacheSize)
				return i % _maxCacheSize;
			if (i >= 0)
				return i;
			return i + _maxCacheSize;
		}
		
		public ushort getID()
		{
			return _id;
		}
		
		
		public void  updateWindow(uint maxSeqNo)
		{
			lock(_window) {
				while (_trailingSeqNo < maxSeqNo) 
				{
					// The packet leaving the window also has its _finalData dropped.
					if (_cache[_startPos] != null)
						_cache[_startPos]._finalData = null;
					_cache[_startPos] = null;
					_trailingSeqNo++;
					_startPos = getPos(_startPos + 1);
					// Wakes every thread waiting on _window after each one-step slide.
					System.Threading.Monitor.PulseAll(_window);
				}
			}
		}
		
		public void moveWindowLeft(uint newTrailingSeqNo)
		{
			lock(_window) {
				while (_trailingSeqNo > newTrailingSeqNo) 
				{
					// The slot just before _startPos becomes the new start, and it is cleared for
					// the lower number.
					uint pos = getPos(_startPos + _maxCacheSize - 1);
					_cache[pos] = null;
					_trailingSeqNo--;
					_startPos = pos;
					System.Threading.Monitor.PulseAll(_window);
				}
			}
		}
	}
}
