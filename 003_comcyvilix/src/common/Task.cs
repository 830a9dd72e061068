using System;
using System.IO;

namespace com.cyvilix.common
{
  ///<summary>
  /// Base class with methods for session, transport and protocol.
  /// All the tasks extend this class.
  ///</summary>
  /// 
  public class Task : TaskRecord, IComparable
  {
    /// <summary>
    /// Zero means no priority was set, so the getter falls back to a default based on the send
    /// mode.
    /// </summary>
    protected int _priority = 0;

    // this constructor is used by clients that set all their own variables.
    public Task () 
    {
    }
    
    public Task(string id, string name, string protocol, System.Collections.ArrayList hostnames, bool saveLocally) : 
      base(id, name, protocol, hostnames, saveLocally)
    {
    }
    

    public Task(TaskRecord taskRecord, bool save): base(taskRecord, save)
    {
    }

    public int Priority 
    {
      get
      {
        // An unset priority gives 5 for TcpPing and 1 for every other mode; setting 0 brings the
        // default back.
        if ( this._priority == 0 )
          if ( this.SendMode == "TcpPing" )
            return 5;
          else
            return 1;
        else 
          return this._priority;
      }
      set
      {
        this._priority = value;
      }
    }

    public int CompareTo(object obj)
    {      
      if (obj is Task)
      {
        Task t = (Task) obj; 

        // Orders by effective priority, lower value first; a null or non-Task argument throws
        // ArgumentException.
        return this.Priority.CompareTo(t.Priority);
      }
      else
      {
        throw new System.ArgumentException("Cyvilix ErrorCode TASK1002: Object compared to is not of type com.cyvilix.common.Task");
      }
    }


    ///<summary>
    /// Process the task
    ///</summary>
    public virtual void execute(Stream networkStream) 
    {
      FlushXml(networkStream);
      
      // Errors from FlushXml are not caught here; only reply parsing errors are logged and
      // swallowed.
      if (WaitForReply == false)
      {
        return;
      }
      else
      {
        try 
        {
          XMLStreamParser parser = new XMLStreamParser(networkStream, this);
          parser.Start();
        }
        catch (Exception sockExcp) 
        {
          Log.Error("Cyvilix ErrorCode TASK1001", sockExcp);
        }
      }
    }
  }
}
