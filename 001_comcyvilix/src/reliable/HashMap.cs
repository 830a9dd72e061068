namespace com.cyvilix.reliable
{
	using System;
	/// <summary>
	/// Open-addressing map keyed by uint. Key 0 marks an empty slot, so 0 cannot be stored as a
	/// key.
	/// </summary>
	public class HashMap
	{
		public uint _size, _capacity, _n;
		public Element[] _e;

		public uint size() { return _n; }
		public bool empty() { return _n==0; }
		public object _default_v = null; //need to store all things inside the hash as objects otherwise cant cast
		public void set_default_value(System.Object v)     { _default_v = v; }

		public System.Object find(uint key)
		{
			uint i = bucket(key);
			System.Object v = (_e[i].k != 0) ? _e[i].v : _default_v;
			return v;
		}

		public System.Object get(uint key) { return find(key); }
		public uint hashcode(uint i)  { return i; }
		public short hashcode(short i)  { return i; }

		public HashMap()
		{
			increase();
		}

		public HashMap(System.Object def)
		{
			_default_v = def;
			increase();
		}

		public uint bucket(uint key)
		{
			// A good value for verification testing is 1, not the normal value of 2
			int inc = 2;

			// Example: key 100 in 8 slots starts at (100>>2)&7 = 1, with step ((100>>6)&7)|1 = 1.
			uint i = (hashcode(key) >> inc) & (_size-1);
			const int inc2 = 6;
			// inc must always be odd to ensure we can always reach all spots
			uint inck = ((hashcode(key) >> inc2) & (_size-1)) | 1;

		    while ((_e[i].k != 0) && (_e[i].k != key)) i = (i + inck) & (_size - 1);
			return i;
		}

		public void increase()
		{
			Element[] oe = _e;
			uint osize = _size;
			// The size stays a power of two, at least 8, so an odd step visits every slot.
			_size *= 2;
			if (_size < 8)
				_size = 8;
			// Growth point near 80% full. Example: 8 slots give a capacity of 5.
			_capacity = (uint)(0.8*_size) - 1;
			_e = new Element[_size];
			uint i;
			for (i = 0; i < _size; i++)
			{
				_e[i].k = 0;
				_e[i].v = 0;
			}
			// Old entries are placed again by bucket under the new size.
			for (i = 0; i < osize; i++)
				if (oe[i].k != 0)
				{
					uint j = bucket(oe[i].k);
					_e[j] = oe[i];
				}
		}

		public void checksize()
		{
		    if (_n >= _capacity)
				increase();
		}

		/// <summary>
		/// Grows first if needed. Returns true when the key replaced an existing entry.
		/// </summary>
		public bool insert(uint key, System.Object val)
		{
		    checksize();
			uint i = bucket(key);
			uint r = (_e[i].k == 0) ? (uint)0 : (uint)1;
			_e[i].k = key;
			_e[i].v = val;
			_n += 1 - r;
			return !(r == 0);
		}

		public void remove(uint key)
		{
			uint i = bucket(key);
			if (_e[i].k != 0)
			{
				_e[i].k = 0;
				_n--;
			}
			if (_e[i].v != null)
				_e[i].v = 0;
			// The keys left are placed again, so none whose probe path ran through the freed slot
			// is cut off by it.
			Element[] oe = _e;
			_e = new Element[_size];
			for (i = 0; i < _size; i++)
				if (oe[i].k != 0)
					_e[bucket(oe[i].k)] = oe[i];
		}

		/// <summary>
		/// Returns the value for key, adding it with _default_v if absent.
		/// </summary>
		public System.Object find_force(uint key)
		{
			checksize();
			uint i = bucket(key);
			if (_e[i].k == 0)
			{
				_e[i].k = key;
				_e[i].v = _default_v;
				_n++;
			}
			return _e[i].v;
		}

		public void clear()
		{
			_e = null;
		    _size = _capacity = _n = 0;
			increase();
		}

		/// <summary>
		/// Cursor iteration. Start ival at 0 and call until it returns false.
		/// </summary>
		public bool each(ref uint ival, ref uint k, ref System.Object v)
		{
			if (ival < 0)
				return false;
			while ((ival < _size) && (_e[ival].k == 0))
				ival=ival+1;
			if (ival >= _size)
				return false;
			k = _e[ival].k;
			v = _e[ival].v;
			ival=ival+1;
			return true;
		}

		public struct Element
		{
			public uint k;
			public object v;
		}
	}
}
