/*
 * Maps uint keys to objects with open addressing and double hashing over a power-of-two table,
 * where key 0 marks an empty slot. The table doubles and is rehashed once the entry count reaches
 * its capacity, and remove rebuilds the table after clearing a slot. Lookups of absent keys give
 * the default value.
 */
namespace com.cyvilix.reliable
{
  /// <summary>
  /// Summary description for HashMap.
  /// </summary>
  public class HashMap
  {
    public uint _size;
    public uint _capacity;
    public uint _n;
    public object _default_v = null;
    public HashMap.Element [] _e;

    public uint size ()
    {
      return _n;
    }

    public bool empty ()
    {
      return (_n == 0);
    }

    public void set_default_value (object v)
    {
      _default_v = v;
    }

    public object find (uint key)
    {
      uint i = bucket (key);
      object ret = (_e[i].k != 0) ?  _e[i].v : _default_v;
      return ret;
    }

    public object get (uint key)

    {
      return find (key);
    }

    //bootstrap
    public HashMap ()
    {
      increase ();
    }

    public HashMap (object def)
    {
      _default_v = def;
      increase ();
    }

    //non public
    public uint bucket (uint key)
    {
      // The step h2 is forced odd, so with a power-of-two size the probe reaches every slot: for
      // size 8 and key 200, h1 = 2 and h2 = 3, and the probe visits 2, 5, 0, 3 and so on.
      uint h1 = (hashcode (key) >> 2 ) & (_size - 1);
      uint h2 = ((hashcode (key) >> 6) & (_size - 1)) | 1;
      while ((_e[h1].k != 0) && (_e[h1].k != key))
        h1 = (h1 + h2) & (_size - 1);
      return h1;
    }

    //non public
    public void increase ()
    {
      Element [] oe = _e;
      uint osize = _size;
      _size = _size * 2;
      if (_size < 8)
        _size = 8;
      // For size 8, (uint)6.4 - 1 = 5, so the sixth insert grows the table to 16.
      _capacity = (uint) (0.8 * _size) - 1;
      _e = new Element [_size];
      for (int j = 0; j < _size; j++)
      {
        _e [j].k = 0;
        _e [j].v = 0;
      }
      // Old entries are re-probed in the new table, since their slots depend on _size.
      for (int j = 0; j < osize; j++)
        if (oe [j].k != 0)
        {
          uint t = bucket (oe [j].k);
          _e [t] = oe [j];
        }
    }

    public void checksize ()
    {
      if (_n >= _capacity)
        increase ();
      return;
    }

    /// <summary>
    /// Returns true when the key was already present and its value was overwritten, and false when
    /// a new entry was added.
    /// </summary>
    public bool insert (uint key, object val)
    {
      checksize ();
      uint i = bucket (key);
      uint j = (_e[i].k == 0 ? (uint) 0 : (uint) 1);
      _e [i].k = key;
      _e [i].v = val;
      _n = _n + (1 - j);
      return (j == 0 ? false : true);
    }

    public void remove (uint key)
    {
      uint i = bucket (key);
      if (_e [i].k != 0)
      {
        _e [i].k = 0;
        _n--;
      }
      if (_e [i].v != null)
        _e [i].v = 0;
      // The keys left are re-probed, so none whose probe path ran through the freed slot is cut
      // off by it.
      Element [] oe = _e;
      _e = new Element [_size];
      for (int j = 0; j < _size; j++)
        if (oe [j].k != 0)
          _e [bucket (oe [j].k)] = oe [j];
    }

    /// <summary>
    /// An absent key is added with the default value, so the caller gets a stored slot value.
    /// </summary>
    public object find_force (uint key)
    {
      checksize ();
      uint i = bucket (key);
      if (_e [i].k == 0)
      {
        _e [i].k = key;
        _e [i].v = _default_v;
        _n++;
      }
      return _e [i].v;
    }

    public uint hashcode (uint i)
    {
      return i;
    }

    public short hashcode (short i)
    {
      return i;
    }
    public void clear ()
    {
      _e = null;
       _size = _capacity = _n = 0;
       increase ();
    }

    /// <summary>
    /// Iterates through the cursor ival, which starts at 0: each call skips empty slots, returns
    /// the next entry and moves ival past it, and false marks the end.
    /// </summary>
    public bool each (ref uint ival, ref uint k, ref object v)
    {
      if (ival < 0)
        return false;
      while (ival < _size && _e [ival].k == 0)
        ival = ival + 1;
      if (ival >= _size)
        return false;
      k = _e [ival].k;
      v = _e [ival].v;
      ival = ival + 1;
      return true;
    }

    public struct Element
    {
      public uint k;
      public object v;
    }
  } //class HashMap
}
