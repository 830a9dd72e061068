using System;
using System.Threading;
using com.cyvilix.common;

namespace com.cyvilix.reliable
{
  /// <summary>
  /// Summary description for Entity.
  /// non public
  /// </summary>
  public class Entity
  {
    public uint     _maxCacheSize;       //maximum number of packs in packet cache
    public CyviLixPacket[]  _cache;       //the cache of packs
    public uint     _seqNo;              //the sequence number of the pack last read
    public uint     _startPos;           //the starting position in the cache
    public uint     _trailingSeqNo;      //the SeqNo of the first pack in the cache
    public bool     _touched;            //if this entity has received a packet
    public ushort   _id;                 //the id of the entity
    public object   _window = new object (); //sync lock

    public Entity (ushort id, uint cacheSize, uint seqNo)
    {
      init (id, cacheSize, seqNo);
    }

    public void init (ushort id, uint cacheSize, uint seqNo)
    {
      _id = id;
      _maxCacheSize = cacheSize;
      _cache = new CyviLixPacket [_maxCacheSize];
      _seqNo = seqNo;
      // Until a packet arrives, the window starts one past the last read number. For example,
      // seqNo 0 gives trailing 1.
      _trailingSeqNo = seqNo + 1;
      if (EndPoint.debug)
        Log.Message ("Entity.java: Entity Created with ID: " + _id);
      _touched = false;

      _startPos = 0;
    }

    //empty constructor
    public Entity(): this(UUID.nextAsShort(), 128, 0){}

    public uint getSeqNo ()
    {
      return _seqNo;
    }

    public bool updateCache (CyviLixPacket mPack)
    {
      uint packetSeqNo = mPack._seqNo;

      lock (_window)
      {
        // The first packet received fixes the start of the window, so a sender that joins
        // mid-stream is not measured from the constructor's sequence number.
        if (!_touched)
        {
          _trailingSeqNo = packetSeqNo;
          _touched = true;
        }
        // Packets at or beyond trailing + size do not fit in the window and are refused, so the
        // caller can drop or retry them.
        if (packetSeqNo >= _trailingSeqNo + _maxCacheSize)
          return false;
        // Packets below trailing have been slid past and their slot belongs to a newer packet, so
        // they are not stored; the caller still takes them as it did.
        if (packetSeqNo < _trailingSeqNo)
          return true;
        // The slot offset is relative to the trailing sequence number, then shifted by the start
        // position and wrapped, so the cache works as a ring of _maxCacheSize packets.
        uint cachePos = getPos (packetSeqNo - _trailingSeqNo + _startPos);
        if ((cachePos < 0) || (cachePos >= _maxCacheSize))
          throw new CyviLixRMException ("Array out of bounds. CyviLixError: EN1001");
        _cache [getPos (packetSeqNo - _trailingSeqNo + _startPos)] = mPack;
      }
      return true;
    }

    public CyviLixPacket getPack (uint seqNo)
    {
      if (((seqNo - _trailingSeqNo) < 0) ||
                  ((seqNo - _trailingSeqNo + 1) > _maxCacheSize))
        return null;
      CyviLixPacket ret = _cache [getPos (seqNo - _trailingSeqNo + _startPos)];
      // A slot can still hold an older packet from a previous lap of the ring, so the sequence
      // number must match.
      if ((ret != null) && (ret._seqNo == seqNo))
        return ret;
      else
        return null;
    }

    /// <summary>
    /// Folds a relative index into the ring. With size 128, index 130 maps to slot 2.
    /// </summary>
    public uint getPos (uint i)
    {
      if (i >= _maxCacheSize)
        return i%_maxCacheSize;
      else if (i >= 0)
        return i;
      else
       return i + _maxCacheSize;
    }

    public ushort getID ()
    {
      return _id;
    }

    /// <summary>
    /// Slides the window forward to maxSeqNo, freeing each leading slot and waking waiters on
    /// _window after every step.
    /// </summary>
    public void updateWindow (uint maxSeqNo)
    {
      lock (_window)
      {
        while (_trailingSeqNo < maxSeqNo)
        {
          if (_cache [_startPos] != null)
            _cache [_startPos]._finalData = null;
          _cache [_startPos] = null;
          _trailingSeqNo ++;
          _startPos = getPos (_startPos + 1);
          Monitor.PulseAll (_window);
        }
      }
    }

    /// <summary>
    /// Slides the window back, clearing the slot that re-enters at the front.
    /// </summary>
    public void moveWindowLeft (uint newTrailingSeqNo)
    {
      uint endPos;
      lock (_window)
      {
        while (_trailingSeqNo > newTrailingSeqNo)
        {
          // _maxCacheSize is added so that at slot 0 the unsigned index does not wrap below zero.
          endPos = getPos (_startPos + _maxCacheSize - 1);
          _cache [endPos] = null;
          _trailingSeqNo--;
          _startPos = endPos;
          Monitor.PulseAll (_window);
        }
      }
    } //moveWindowLeft
  } //class Entity
}
