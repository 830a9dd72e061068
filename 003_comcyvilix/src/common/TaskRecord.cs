/*
 * Keeps one task's state in a TaskDataRecord object and gives typed get/set access to it, keeping
 * a report file on disk and a length-prefixed XML wire form in step with it. Instances are built
 * empty, from explicit fields, as a deep copy of another record, from a file, or from a network
 * stream. When a report file has been set up by initializeFile or the file constructor, nearly
 * every setter and list update reserializes the whole record into that file. The receiver list,
 * along with the success, failure and total counters, tracks per-host results, and the record
 * turns "Completed" once success plus failure reaches the total. The methods that change receivers
 * hold recordLock, and checkAndAddHostPosition depends on its callers having taken that lock.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace com.cyvilix.common
{
  public class TaskRecord : TaskReportDataInterface
  {
	  /// <summary>
	  /// A single serializer is used for every conversion of the record, whether to a file, to a
	  /// string for logs, to a network stream, or into the memory round trip that the copy
	  /// constructor does.
	  /// </summary>
	  private XmlSerializer ser = new XmlSerializer(typeof (TaskDataRecord));
      /// <summary>
      /// Holds all task data, and the properties read and write it directly. It stays null only
      /// when construction fails, and IsComplete and initXml check for that case.
      /// </summary>
      private TaskDataRecord xml = null;
      /// <summary>
      /// Path of the report file. While it is null, FlushXml() does nothing, so setters change only
      /// memory until initializeFile or the file constructor assigns a path.
      /// </summary>
      private string xmlFileName = null;

      /// <summary>
      /// Guards the receiver array in the AddReceivers, CreateMcastTargets, GetReceivers and
      /// reportStatus methods. The property setters and counters do not take this lock.
      /// </summary>
      private object recordLock = new object();
      /// <summary>
      /// When true, the constructors call initializeFile, which sets up the report file.
      /// </summary>
      private bool saveLocally = false;

      /// <summary>
      /// Creates a default record and no report file. Its initXml setters therefore do not write to
      /// disk.
      /// </summary>
      public TaskRecord() 
      {
        CreateDefaultXml();
      }

      public TaskRecord(TaskRecord record, bool save) 
      {
        // Deep copy: the source record is serialized into memory and then read back, so nothing
        // inside xml is shared with the source.
        MemoryStream memStream = new MemoryStream();
        ser.Serialize(memStream, record.xml);
        memStream.Position = 0;

        this.xml = (TaskDataRecord)ser.Deserialize(memStream);
        // initXml replaces the copied originator, multicast, PGM and P2P chain settings with this
        // process's values and resets the status to "Queued". xmlFileName is still null here, so
        // nothing is written yet.
        this.initXml();

        saveLocally = save;
        // When saving is requested, the copy gets its own report file, named after the copied id
        // and name.
        if ( saveLocally )
           initializeFile(xml.taskIdentifier.id, xml.taskIdentifier.name); 
      }

      ///<summary> 
      /// Creates the TaskRecord from a length-prefixed stream, e.g. from
      /// a network socket.
      ///</summary>
      ///<param name="strm"> 
      /// Input stream
      ///</param>
      public TaskRecord(Stream strm)  
      {
        // Rejects write-only streams before any read is attempted.
        if (!strm.CanRead)
          throw new Exception("Cyvilix ErrorCode: TSKR1001. TaskRecord can't be created from a stream that can't be read");
        
        try 
        {
          MemoryStream memStream = new MemoryStream();
          // The first 4 bytes hold the payload length as written by FlushXml(Stream). The loop
          // keeps reading until all 4 have arrived, because Read may return fewer bytes, and it
          // fails if the stream ends first.
          byte[] bytes = new byte[4];
          
          int lenRead = 0;
          int headerRead = 0;
          while ( headerRead < 4 )
          {
            lenRead = strm.Read(bytes, headerRead, 4 - headerRead);
            if ( lenRead <= 0 )
              throw new EndOfStreamException("TaskRecord length prefix incomplete");
            headerRead += lenRead;
          }
          
          // BitConverter uses the machine's byte order, so the sender and receiver must agree on
          // it. Any value of zero or less skips the payload loop and goes straight to
          // deserializing an empty buffer.
          int lenToRead = BitConverter.ToInt32(bytes, 0);
          Log.Message("TaskRecord receive length: " + lenToRead);
          int pos = 0;
          
          // Reads the payload in chunks of at most 8192 bytes until lenToRead hits zero. For
          // example, a length of 10000 takes at least two reads, such as 8192 and then 1808.
          bytes = new Byte[8192];
          while ( lenToRead > 0 )
          {
            lenRead = strm.Read(bytes, 0, Math.Min(bytes.Length, lenToRead));
            if ( lenRead <= 0 )
              throw new EndOfStreamException("TaskRecord stream ended before " + lenToRead + " remaining bytes were received");
            memStream.Write(bytes, 0, lenRead);
            pos += lenRead;
            lenToRead = lenToRead - lenRead;
          }
          
          memStream.Position = 0;
          // A record built this way does not call initXml and has no file path, so its setters
          // never write to disk.
          xml = (TaskDataRecord) ser.Deserialize(memStream);

          memStream.Close();
        }
        catch(Exception e)
        {
          // Every failure while reading or deserializing, the end-of-stream cases included, is
          // logged and then rethrown wrapped in a CyvilixException.
          Log.Error("Cyvilix ErrorCode:Task Cons:", e);
          throw new CyvilixException("Cyvilix ErrorCode: TSKR1002.", e);
        }
      }

      /// <summary>
      /// Loads the record from an XML file, and later setter calls write back to that same file.
      /// </summary>
      public TaskRecord(string filename) 
      {
        xmlFileName = filename;
        OpenXml();
      }
      
      private void OpenXml() 
      {
        // OpenXml is called only by the file constructor, which has always set xmlFileName
        // beforehand.
        if ( xmlFileName != null ) 
        {
          using ( TextReader tr = new StreamReader(xmlFileName) ) 
          {
            xml = (TaskDataRecord) ser.Deserialize(tr); 
          }
        }
      }

      
      /// <summary>
      /// The arraylist holds RemoteEndPoints or host names
      /// </summary>
      /// <param name="receivers"></param>
      public TaskRecord(string id, string name, string protocol, ArrayList receivers) : this(id, name, protocol, receivers, true) 
      {
      }
      
      /// <summary>
      /// CreateDefaultXml runs before initializeFile on purpose: initializeFile writes xml and sets
      /// startTimeStamp on it, so xml must already exist.
      /// </summary>
      public TaskRecord(string id, string name, string protocol, ArrayList hostnames, bool save) 
      {
        CreateDefaultXml();

        xml.taskIdentifier.id = id;
        xml.taskIdentifier.name = name;
        xml.taskIdentifier.transportMode = protocol;

        saveLocally = save;
        if ( saveLocally )
           initializeFile(id, name); 

        
        // TotalCount is set from the list's length, even when that length is 0. A receiver array
        // is allocated only when the list holds at least one host.
        if ( hostnames != null ) 
        {
          int count = hostnames.Count;
          TotalCount = count;
          
          if ( count > 0 ) 
          {
            // An element may be a RemoteEndPoint, in which case its Hostname is stored, or a
            // string, which is stored as it is. An element of any other type leaves its entry's
            // hostname unset.
            xml.Receivers = new TaskDataRecord.Receiver[count];
            for ( int i=0; i < count; i++ ) 
              if ( hostnames[i] is RemoteEndPoint )
                xml.Receivers[i].hostname = ((RemoteEndPoint)hostnames[i]).Hostname;
              else if ( hostnames[i] is String )
                xml.Receivers[i].hostname = (string)hostnames[i];
            
          }
        }
      }

      /// <summary>
      /// Builds the path CyvilixHome/report/&lt;name&gt;/&lt;id&gt;.txt, moves any existing file at
      /// that path aside, stamps the start time, and writes the first copy of the record. An id or
      /// name that is null or empty is rejected.
      /// </summary>
      public virtual void initializeFile(string id, string name) 
      {
        if ( name == null || name == String.Empty ||
             id == null || id == String.Empty )
             throw new CyvilixException("Cyvilix ErrorCode TR1101: Task ID/Name is null");

        string directoryPath = CyvilixConstants.CyvilixHome + Path.DirectorySeparatorChar + "report";
        if ( ! Directory.Exists(directoryPath) ) 
        {
          try 
          {
            Directory.CreateDirectory(directoryPath);
          }
          catch ( Exception e ) 
          {
            // If the report directory cannot be created, the files go under CyvilixHome directly.
            directoryPath = CyvilixConstants.CyvilixHome;
            Log.Warning("Could create directory for reporting task. Directory path = " + 
                        directoryPath + Path.DirectorySeparatorChar + ". Using cyviLix home directory = " + 
                        CyvilixConstants.CyvilixHome, e);
          }
        
        }
        
        // Failing to create the per-name subdirectory only logs a warning. The FlushXml at the end
        // then throws TSKR 1904 if the directory really is missing.
        if ( ! Directory.Exists(directoryPath + 
                                Path.DirectorySeparatorChar + name) ) 
        {
          try 
          {
            Directory.CreateDirectory(directoryPath + 
                                      Path.DirectorySeparatorChar + name);
          }
          catch ( Exception e ) 
          {
            Log.Warning("Could not  create directory for reporting task.ExceptionReportTask. Directory path = " + 
                        directoryPath + Path.DirectorySeparatorChar + name, e);
          }
        }
        
        // Dots become underscores, so an id of "1.2" gives the file name "1_2.txt".
        id = id.Replace('.', '_');

        string fileName = directoryPath + Path.DirectorySeparatorChar + 
                          name + Path.DirectorySeparatorChar + id + ".txt";
        try 
        {
          // An earlier report is renamed to <id>_old.txt. Any error from the move, for example
          // when an _old file is already there, is ignored, and the StreamWriter in FlushXml then
          // overwrites the existing file.
          if ( File.Exists(fileName) ) 
          {
            string oldFileName =  directoryPath + Path.DirectorySeparatorChar + 
                                  name + Path.DirectorySeparatorChar + id + "_old.txt";
            File.Move(fileName, oldFileName);
          }
        }
        catch ( Exception ) 
        {}

        // The start time is stored as local short date plus long time text, in the format of the
        // current culture.
        xml.taskStatus.startTimeStamp = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString();

        // Assigning the path is what turns on file persistence for every later setter call.
        xmlFileName = fileName;
        FlushXml();

      }

      /// <summary>
      /// Any failure while building the default record is wrapped as TSKR 1201.
      /// </summary>
      private void CreateDefaultXml() 
      {
        try 
        {
          xml = new TaskDataRecord();
          initXml();
        }
        catch ( Exception e ) 
        {
          throw new CyvilixException("Cyvilix ErrorCode TSKR 1201", e);
        }
      }

      /// <summary>
      /// Fills in the defaults for this process through the property setters. Those setters write
      /// to the file only when xmlFileName is already set.
      /// </summary>
      private void initXml() 
      {
        if ( xml == null )
          return;
          
        // The originator shows whether this process runs as the admin or as an agent.
        if ( CyvilixConstants.IsAdmin )
          Originator = "Admin";
        else
          Originator = "Agent";

        // Copies the transport settings from CyvilixConstants into registerAdmin so they travel
        // along with the task.
        McastAddress  = CyvilixConstants.McastAddress;
        McastPort     = CyvilixConstants.McastPort;
        PGMAddress    = CyvilixConstants.PGMAddress;
        PGMPort       = CyvilixConstants.PGMPort;
        P2pChainPort  = CyvilixConstants.P2pChainPort;
        // Every new or copied record starts out in the "Queued" state.
        TaskStatus    = "Queued";
      }

      /// <summary>
      /// Gives the full XML text of the record. It is used for logging, and it wraps serializer
      /// errors as TSKR 1902.
      /// </summary>
      public string ReportAsString() 
      {
        string str = string.Empty;
        try 
        {
          StringWriter w   = new StringWriter();
          ser.Serialize(w, xml);
          str = w.ToString();
        }
        catch (Exception e) 
        {
          throw new CyvilixException("Cyvilix ErrorCode: TSKR 1902", e);
        }

        return str;
      }

      /// <summary>
      /// Sends the record as a 4-byte length prefix followed by the XML bytes, which is the framing
      /// the Stream constructor reads. The record is serialized once for the log line and again for
      /// sending.
      /// </summary>
      public void FlushXml(Stream strm) 
      {
        Log.Message("Flushing to remote: " + ReportAsString());

        if ( !strm.CanWrite )
          throw new CyvilixException("Cyvilix ErrorCode: TSKR 1100. Can't write to stream");

        try 
        {
          MemoryStream memStream = new MemoryStream();
          ser.Serialize(memStream, xml);

          // GetBuffer returns the internal buffer, which may be longer than the data in it, so
          // only the first memStream.Length bytes are sent.
          byte [] toSend = memStream.GetBuffer();
          int length  = unchecked((int) memStream.Length);
          
          // The prefix uses the machine's byte order, just as the reader side does.
          byte[] lengthBytes = BitConverter.GetBytes(length);

          Log.Message("Flushing Task length: " + length);
          // The prefix and the payload are written as two separate calls and then flushed
          // together.
          strm.Write(lengthBytes, 0, 4);
          strm.Write(toSend, 0, length);
          strm.Flush();
          memStream.Close();
        }
        catch (Exception e) 
        {
          throw new CyvilixException("Cyvilix ErrorCode: TSKR 1903", e);
        }
        
      }

      /// <summary>
      /// Rewrites the whole report file with the current record whenever a path has been set. I/O
      /// and serializer errors come out as TSKR 1904.
      /// </summary>
      private void FlushXml() 
      {
        try 
        {
          if ( xmlFileName != null ) 
          {
            using ( TextWriter tw = new StreamWriter(xmlFileName) ) 
            { 
              ser.Serialize(tw, xml);
              tw.Flush();
            }
          }
        }
        catch (Exception e) 
        {
          throw new CyvilixException("Cyvilix ErrorCode: TSKR 1904", e);
        }
      }
      
      /// <summary>
      /// Every element must be a string, because each one is cast to string, unlike the
      /// constructor, which also takes RemoteEndPoint values.
      /// </summary>
      public void AddReceivers(ArrayList hosts) 
      {
        if ( hosts == null )
          return;

        lock(recordLock)
        {
          int count = hosts.Count;
          // When the list is still empty, the entries are filled directly, and each host is also
          // converted to a RemoteEndPoint so its IP address can be recorded whenever one is
          // available.
          if ( xml.Receivers == null ) 
          {
            xml.Receivers = new TaskDataRecord.Receiver[count];
            for ( int i=0; i < count; i++ ) 
            {
              xml.Receivers[i].hostname = (string)hosts[i];
              // The string is cast to RemoteEndPoint through that type's conversion, and the ip
              // field is filled only when the resulting IPAddress is not null.
              RemoteEndPoint p = (RemoteEndPoint)xml.Receivers[i].hostname;
              if ( p.IPAddress != null )
                xml.Receivers[i].ip = p.IPAddress.ToString();
            }
            FlushXml();
            return;
          }

          // When receivers already exist, hosts are merged one at a time, and any host that
          // matches an existing entry is skipped.
          for (int i=0; i < count; i++)
             checkAndAddHostPosition((string)hosts[i]);
          
          FlushXml();
        }
      }

      /// <summary>
      /// Does the same merge as the ArrayList overload but without looking up IP addresses. Here
      /// the null check runs inside the lock.
      /// </summary>
      public void AddReceivers(string [] hosts) 
      {
        lock(recordLock)
        {
          if ( hosts == null )
            return;

          int count = hosts.Length;
          if ( xml.Receivers == null ) 
          {
            xml.Receivers = new TaskDataRecord.Receiver[count];
            for ( int i=0; i < count; i++ ) 
            {
              xml.Receivers[i].hostname = hosts[i];
            }
            FlushXml();
            return;
          }

          for (int i=0; i < count; i++)
             checkAndAddHostPosition(hosts[i]);
          
          FlushXml();
        
        }
      }

      /// <summary>
      /// Replaces the multicast pre-registration targets with exactly the given host strings. The
      /// old targets are dropped, not merged.
      /// </summary>
      public void CreateMcastTargets(ArrayList hosts)
      {
        lock(recordLock)
        {
          if ( hosts == null )
            return;
        
          int count = hosts.Count;
          
          xml.mcastPreRegistration.targets = new TaskDataRecord.Receiver[count];
          for (int i = 0; i < count; i++)
          {
            xml.mcastPreRegistration.targets[i].hostname = (string)hosts[i];
          }
          
          FlushXml();
        }
      }

      /// <summary>
      /// Returns a fresh array of the receiver hostnames, or null when no receivers exist. The copy
      /// is taken under the lock.
      /// </summary>
      public string [] GetReceivers()
      {
        lock(recordLock)
        {
          if ( xml.Receivers == null )
            return null;

          int size = xml.Receivers.Length;
          string [] hostnames = new string[size];

          for (int i=0; i < size; i++)
          {
            hostnames[i] = xml.Receivers[i].hostname;
          }

          return hostnames;
        }
      }

      /// Synchronized externally by calling method
      private int checkAndAddHostPosition(string host) 
      {
        // Finds the receiver entry for host and returns its index, adding a new entry at the end
        // when there is no match. Callers hold recordLock, and a new entry is written to the file
        // right away.
        if ( xml.Receivers == null ) 
        {
          xml.Receivers = new TaskDataRecord.Receiver[1];
          xml.Receivers[0].hostname = host;
          FlushXml();
          return 0;
        }
        else 
        {
        
          // Matches are decided by RemoteEndPoint equality on values converted from the strings,
          // not by comparing the strings directly, so two different host texts may still count as
          // the same receiver.
          RemoteEndPoint searchfor = (RemoteEndPoint)host;
          Log.Message("Task Status searching for " + searchfor);

          for (int i=0; i < xml.Receivers.Length; i++ ) 
          {
            RemoteEndPoint storedItem = (RemoteEndPoint)xml.Receivers[i].hostname;
            Log.Message("Searching for: " + searchfor + " Looping " + storedItem);
      
            if ( storedItem == searchfor ) 
            {
              Log.Message("Found : " + searchfor + " at " + i);
              return i;
            }
          }

          // The array grows by exactly one. With 3 receivers, the new host goes to index 3 and 3
          // is returned.
          int size = xml.Receivers.Length;
          TaskDataRecord.Receiver [] temp = new TaskDataRecord.Receiver[size+1];

          Array.Copy(xml.Receivers, 0, temp, 0, size);
          temp[size].hostname = host;
          xml.Receivers = temp;

          FlushXml();
          return size;
        }
      }

      /// <summary>
      /// Complete means every counted host has either succeeded or failed. A total of 0 with no
      /// results also counts as complete.
      /// </summary>
      public bool IsComplete() 
      {
        if ( xml == null )
          return false;
        else if ( SuccessCount + FailureCount == TotalCount )
          return true;
        return false;
      }

      /// <summary>
      /// Only ever sets the status to "Completed" and never clears it.
      /// </summary>
      public void checkStatus() 
      { 
        if ( IsComplete() && xml != null )
          TaskStatus = "Completed";
      }

      /// <summary>
      /// 
      /// This method gets used by the Admin to update themself
      /// with data from the completed tasks of the agents.
      /// 
      /// </summary>
      /// <param name="agent"></param>
      public void reportStatus(TaskRecord agent) 
      {
        // Merges the sender block of an agent's record into this record's matching receiver entry,
        // adding the entry if it is missing. Only the fields that are not null get copied.
        lock(recordLock)
        {
          int pos = checkAndAddHostPosition(agent.xml.sender.hostname);
          if ( agent.xml.sender.ip != null )
            xml.Receivers[pos].ip = agent.xml.sender.ip;
          if ( agent.xml.sender.port != null )
            xml.Receivers[pos].port = agent.xml.sender.port;

          if ( agent.xml.sender.status  != null ) 
          {
            Log.Message("Updating status for host " + agent.xml.sender.hostname);
            xml.Receivers[pos].status = agent.xml.sender.status;
          }
        
          xml.Receivers[pos].executionTimeStamp = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString();
        
          if ( agent.xml.sender.exception != null )
            xml.Receivers[pos].exception = agent.xml.sender.exception;
          if ( agent.xml.sender.exceptionTrace != null )
            xml.Receivers[pos].exceptionTrace = agent.xml.sender.exceptionTrace;
          if ( agent.xml.sender.result != null)
            xml.Receivers[pos].result = agent.xml.sender.result;
          if ( agent.xml.sender.Files != null )
            xml.Receivers[pos].Files = agent.xml.sender.Files;
          
          // A status of "Success" adds one success. Any other status, and a missing status too,
          // adds one failure. The counter setters clamp the total, as described at SuccessCount.
          if ( agent.xml.sender.status != null )
            if ( agent.xml.sender.status.Equals("Success") )
              SuccessCount += 1;
            else
              FailureCount += 1;
          else
            FailureCount += 1;
          
          checkStatus();
          FlushXml();
        }
      }

      public void reportStatus(string dirpath, string senderHostname, string status, string exceptionMessage, string exceptionTrace, string results) 
      {
        lock(recordLock)
        {
          // The host is looked up or appended in the same way as in the record-based overload.
          int pos = checkAndAddHostPosition(senderHostname);
          
          xml.Receivers[pos].executionTimeStamp = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString();
          // status must not be null, because it is stored and then checked with Equals further
          // down.
          xml.Receivers[pos].status = status;
          
          if ( exceptionMessage != null )
            xml.Receivers[pos].exception = exceptionMessage;
          if ( exceptionTrace != null )
            xml.Receivers[pos].exceptionTrace = exceptionTrace;
        
          // For a "ListFiles" task, the results are split into lines and stored as the host's file
          // list. For any other task they are stored as a single result string.
          if ( results != null )
            if ( TaskName == "ListFiles" ) 
            {
              // count the number of files to size the Files array
              int count = 0;
              StringReader sr = new StringReader(results);
              while( true ) 
              {
                string line = sr.ReadLine();
                if ( line != null )
                  count ++;
                else
                  break;
              }
              
              // Two passes are made over the text: the first counts lines to size the array and
              // the second fills it. For "a\nb\n" ReadLine yields "a" and "b", so the Files array
              // holds 2 entries.
              xml.Receivers[pos].Files = new TaskDataRecord.File[count];
              sr = new StringReader(results);
              count = 0;
              while ( true ) 
              {
                string line = sr.ReadLine();
                if ( line != null ) 
                {
                  xml.Receivers[pos].Files[count].name = line;
                  count ++;
                }
                else
                  break;
              }
            }
            else
              xml.Receivers[pos].result = results;
        
          // Only the exact values "Success" and "Failure" change the counters. Any other status is
          // stored but is not counted.
          if ( status.Equals("Success") )
            SuccessCount += 1;
          else if ( status.Equals("Failure") )
            FailureCount += 1;
        
          checkStatus();
          FlushXml();
        }
      }

      /// <summary>
      /// Goes through ExceptionMessage, which also marks every host without a result as failed.
      /// </summary>
      public void execError(Exception e) 
      {
        ExceptionMessage = e.Message;
      }

      /// <summary>
      /// Records the file names on the sender block. A null or empty array leaves the existing list
      /// unchanged.
      /// </summary>
      public void reportFiles(string [] files) 
      {
        if ( files == null )
          return;
        
        if ( files.Length == 0 )
          return;
        
        xml.sender.Files = new TaskDataRecord.File[files.Length];
        for( int i=0; i<files.Length; i++ )
          xml.sender.Files[i].name = files[i];
        
        FlushXml();
      }

      public string XmlFileName 
      {
        get 
        {
          return xmlFileName;
        }
      }


      /// <summary>
      /// The counts are stored as strings in the XML. A null string converts to 0, and a string
      /// that is not numeric makes the getter throw.
      /// </summary>
      public int TotalCount 
      {
        get 
        {
          return Convert.ToInt32(xml.taskStatus.totalCount);
        }
        set 
        {
          xml.taskStatus.totalCount = Convert.ToString(value);
          FlushXml();
        }
      }

      public string TaskName 
      {
        get 
        {
          return xml.taskIdentifier.name;
        }
        set 
        {
          xml.taskIdentifier.name = value;
          FlushXml();
        }
      }

      public string TaskID 
      {
        get 
        {
          return xml.taskIdentifier.id;
        }
        set 
        {
          xml.taskIdentifier.id = value;
          FlushXml();
        }
      }

      public TaskDataRecord.Receiver Sender
      {
        get 
        {
          return xml.sender;
        }
        set 
        {
          xml.sender = value;
          FlushXml();
        }
      }

      public string TaskStatus 
      {
        get 
        {
          return xml.taskStatus.status;
        }
        set 
        {
          xml.taskStatus.status = value;
          FlushXml();
        }
      }

      /// <summary>
      /// Unlike the other setters, this one does not write the file, so progress updates stay in
      /// memory until some other setter flushes the record.
      /// </summary>
      public int CopyFileProgressCount 
      {
	      get
	      {
		      return Convert.ToInt32(xml.copyFile.progress);
	       }
	      set
	      {
		      xml.copyFile.progress = Convert.ToString(value);
	      }
      }

      /// <summary>
      /// The value is clamped so that success plus failure never goes above the total. With a total
      /// of 5 and 2 failures, setting 4 stores 3. A value that is negative after clamping is
      /// dropped without changing anything.
      /// </summary>
      public int SuccessCount 
      {
        get 
        {
          return Convert.ToInt32(xml.taskStatus.successCount);
        }
        set 
        {
          if ( value + FailureCount > TotalCount )
            value = TotalCount - FailureCount;
          if ( value < 0 )
            return;
            
          xml.taskStatus.successCount = Convert.ToString(value);
          checkStatus();
          FlushXml();
        }
      }

      /// <summary>
      /// Turns every host that does not yet have a result into a failure. With a total of 5 and 2
      /// successes, the failure count becomes 3 and the record completes. Nothing happens when the
      /// total is 0 or less.
      /// </summary>
      public void FailAll() 
      {
        if ( TotalCount <= 0 )
          return;
        FailureCount = TotalCount - SuccessCount;
      }

      /// <summary>
      /// Clamped in the same way as SuccessCount, with the two counters swapping roles.
      /// </summary>
      public  int FailureCount 
      {
        get 
        {
          return Convert.ToInt32(xml.taskStatus.failureCount);
        }
        set 
        {
          if ( value + SuccessCount > TotalCount )
            value = TotalCount - SuccessCount;
          if ( value < 0 )
            return;
            
          xml.taskStatus.failureCount = Convert.ToString(value);
          checkStatus();
          FlushXml();
        }
      }

      public string SenderTaskStatus 
      {
        get 
        {
          return xml.sender.status;
        }
        set 
        {
          xml.sender.status = value;
          FlushXml();
        }
      }

      public string Result 
      {
        get 
        {
          return xml.sender.result;
        }
        set 
        {
          xml.sender.result = value;
          FlushXml();
        }
      }

      /// <summary>
      /// Setting an exception message, or a trace in the property below, also calls FailAll, so
      /// every remaining host is counted as failed.
      /// </summary>
      public string ExceptionMessage 
      {
        get 
        {
          return xml.sender.exception;
        }
        set 
        {
          xml.sender.exception = value;
          FailAll();
          FlushXml();
        }
      }

      public string ExceptionTrace 
      {
        get 
        {
          return xml.sender.exceptionTrace;
        }
        set 
        {
          xml.sender.exceptionTrace = value;
          FailAll();
          FlushXml();
        }
      }

      public string Originator 
      {
        get 
        {
          return xml.taskIdentifier.originator;
        }
        set 
        {
          xml.taskIdentifier.originator = value;
          FlushXml();
        }
      }

      public string SendMode 
      {
        get 
        {
          return xml.taskIdentifier.transportMode;
        }
        set 
        {
          xml.taskIdentifier.transportMode = value;
          FlushXml();
        }
      }

      /// <summary>
      /// Decides whether execute reads a reply after sending. Multicast, PGM and P2PChain tasks
      /// never wait. The admin always waits. An agent waits only for a ServiceClient task whose
      /// name is "CommandType" and whose command type is "Query".
      /// </summary>
      public bool WaitForReply 
      {
        get 
        {
          if ( SendMode == "multicast" ||
               SendMode == "PGM" ||
               SendMode == "P2PChain" )
            return false;
          else if ( CyvilixConstants.IsAdmin )
            return true;
          else if ( Originator != null &&
                    Originator == "ServiceClient" &&
                    TaskName != null &&
                    TaskName == "CommandType" &&
                    CommandType != null &&
                    CommandType == "Query" )
            return true;
          else
            return false;
        }
      }

      /// <summary>
      /// An agent replies only to tasks sent in a mode other than multicast, PGM or P2PChain, and
      /// the admin never replies.
      /// </summary>
      public bool ShouldReply 
      {
        get 
        {
          if ( SendMode == "multicast" ||
               SendMode == "PGM" ||
               SendMode == "P2PChain" )
            return false;
          else if ( CyvilixConstants.IsAdmin )
            return false;
          else
            return true;
        }
      }

      public string SenderHostname 
      {
        get 
        {
          return xml.sender.hostname;
        }
        set 
        {
          xml.sender.hostname = value;
          FlushXml();
        }
      }

      /// <summary>
      /// The port is stored as text. An unset port reads as 0.
      /// </summary>
      public int SenderPort 
      {
        get 
        {
          return Convert.ToInt32(xml.sender.port);
        }
        set 
        {
          xml.sender.port = Convert.ToString(value);
          FlushXml();
        }
      }

      public string SenderIP 
      {
        get 
        {
          return xml.sender.ip;
        }
        set 
        {
          xml.sender.ip = value;
          FlushXml();
        }
      }
      public int AgentVersion 
      {
        get 
        {
          return Convert.ToInt32(xml.sender.agentVersion);
        }
        set 
        {
          xml.sender.agentVersion = Convert.ToString(value);
          FlushXml();
        }
      }
      public string McastAddress 
      {
        get 
        {
          return xml.registerAdmin.mcastAddress;
        }
        set 
        {
          xml.registerAdmin.mcastAddress = value;
          FlushXml();
        }
      }


      public int McastPort 
      {
        get 
        {
          return Convert.ToInt32(xml.registerAdmin.mcastPort);
        }
        set 
        {
          xml.registerAdmin.mcastPort = Convert.ToString(value);
          FlushXml();
        }
      }

      public string PGMAddress 
      {
        get 
        {
          return xml.registerAdmin.pgmAddress;
        }
        set 
        {
          xml.registerAdmin.pgmAddress = value;
          FlushXml();
        }
      }

      public int PGMPort 
      {
        get 
        {
          return Convert.ToInt32(xml.registerAdmin.pgmPort);
        }
        set 
        {
          xml.registerAdmin.pgmPort = Convert.ToString(value);
          FlushXml();
        }
      }

      public int P2pChainPort 
      {
        get 
        {
          return Convert.ToInt32(xml.registerAdmin.p2pChainPort);
        }
        set 
        {
          xml.registerAdmin.p2pChainPort = Convert.ToString(value);
          FlushXml();
        }
      }

      public string TargetHostname 
      {
        get 
        {
          return xml.registerAdmin.targetHostname;
        }
        set 
        {
          xml.registerAdmin.targetHostname = value;
          FlushXml();
        }
      }

      public string TargetIP 
      {
        get 
        {
          return xml.registerAdmin.targetIP;
        }
        set 
        {
          xml.registerAdmin.targetIP = value;
          FlushXml();
        }
      }

      public int TargetPort 
      {
        get 
        {
          return Convert.ToInt32(xml.registerAdmin.targetPort);
        }
        set 
        {
          xml.registerAdmin.targetPort = Convert.ToString(value);
          FlushXml();
        }
      }

      public string CopyFileName 
      {
        get 
        {
          return xml.copyFile.fileName;
        }
        set 
        {
          xml.copyFile.fileName = value;
          FlushXml();
        }
      }

      
      public long CopyFileSize 
      {
        get 
        {
          return Convert.ToInt64(xml.copyFile.fileSize);
        }
        set 
        {
          xml.copyFile.fileSize = Convert.ToString(value);
          FlushXml();
        }
      }
          
      public string CopyFileLocalDir 
      {
        get 
        {
          return xml.copyFile.localDir;
        }
        set 
        {
          xml.copyFile.localDir = value;
          FlushXml();
        }
      }

      public string CopyFileRemoteDir 
      {
        get 
        {
          return xml.copyFile.remoteDir;
        }
        set 
        {
          xml.copyFile.remoteDir = value;
          FlushXml();
        }
      }

      public string CommandType 
      {
        get 
        {
          return xml.command.commandType;
        }
        set 
        {
          xml.command.commandType = value;
          FlushXml();
        }
      }


      public string InstallFilePath
      {
        get
        {
          return xml.command.installFilePath;
	}
        set
        {
          xml.command.installFilePath = value;
          FlushXml();
        }
      }

      public string InstallFileName 
      {
	      get
	      {
          return xml.command.installFileName;
        }
        set
        {
          xml.command.installFileName = value;
          FlushXml();
        }
      }

      /// <summary>
      /// Stored as the text that Convert.ToString(bool) produces. The getter accepts "True" or
      /// "False" in any letter case, treats null as false, and throws on any other text.
      /// </summary>
      public bool IsInstall 
      {
	      get
	      {
          return Convert.ToBoolean(xml.command.isInstall);
	      }
        set 
        {
          xml.command.isInstall = Convert.ToString(value);
          FlushXml();
        }
      }

      public string Arguments 
      {
        get 
        {
          return xml.command.arguments;
        }
        set 
        {
          xml.command.arguments = value;
          FlushXml();
        }
      }

      public string UnInstallSoftwareName 
      {
        get 
        {
          return xml.command.unInstallSoftwareName;
        }
        set 
        {
          xml.command.unInstallSoftwareName = value;
          FlushXml();
        }
      }

      public string ListFilesDirName 
      {
        get 
        {
          return xml.command.listFilesDirName;
        }
        set 
        {
          xml.command.listFilesDirName = value;
          FlushXml();
        }
      }

      public string DeleteFileName 
      {
        get 
        {
          return xml.command.deleteFileName;
        }
        set 
        {
          xml.command.deleteFileName = value;
          FlushXml();
        }
      }

      public string getTaskID() 
      {
        return xml.taskIdentifier.id;
      }

      public string getTaskName() 
      {
        return xml.taskIdentifier.name;
      }

      public string getTransportMode() 
      {
        return xml.taskIdentifier.transportMode;
      }

      /// <summary>
      /// Returns the same array as GetReceivers but without taking recordLock.
      /// </summary>
      public string [] getHostnames() 
      {
        if ( xml.Receivers == null )
          return null;

        int size = xml.Receivers.Length;
        string [] hostnames = new String[size];
        
        for (int i=0; i< size; i++ ) 
        {
          hostnames[i] = xml.Receivers[i].hostname;
        }
        return hostnames;
      }

      public string getStatus() 
      {
        return xml.taskStatus.status;
      }

      public string getStartTimeStamp() 
      {
        return xml.taskStatus.startTimeStamp;
      }

      public int getTotalCount() 
      {
        return TotalCount;
      }

      public int getSuccessCount()
      {
        return SuccessCount;    
      }

      public int getFailureCount()
      {
        return FailureCount;    
      }
       
      /// <summary>
      /// This and the other getHost lookups match the hostname by exact string equality and return
      /// the first matching entry, or null when no entry matches.
      /// </summary>
      public string getHostStatus(string hostname) 
      {
        if ( xml.Receivers == null ) 
          return null;
        
        int size = xml.Receivers.Length;
        
        for (int i=0; i < size; i++)
          if ( hostname== xml.Receivers[i].hostname )
            return xml.Receivers[i].status;

        return null;
      }

      public string getHostExecutionTimeStamp(string hostname) 
      {
        if ( xml.Receivers == null ) 
          return null;
        
        int size = xml.Receivers.Length;
        
        for (int i=0; i < size; i++)
          if ( hostname== xml.Receivers[i].hostname )
            return xml.Receivers[i].executionTimeStamp;

        return null;
      }

      public string getHostExceptionMessage(string hostname) 
      {
        if ( xml.Receivers == null ) 
          return null;
        
        int size = xml.Receivers.Length;
        
        for (int i=0; i < size; i++)
          if ( hostname== xml.Receivers[i].hostname )
            return xml.Receivers[i].exception;

        return null;
      }

      public string getHostResult(string hostname) 
      {
        if ( xml.Receivers == null ) 
          return null;
        
        int size = xml.Receivers.Length;
        
        for (int i=0; i < size; i++)
          if ( hostname== xml.Receivers[i].hostname )
            return xml.Receivers[i].result;

        return null;
      }

      /// <summary>
      /// Returns a copy of the file names stored for the host, or null when the host is unknown or
      /// no file list has been recorded.
      /// </summary>
      public string [] getHostFileList(string hostname) 
      {
        if ( xml.Receivers == null ) 
          return null;
        
        int size = xml.Receivers.Length;
        
        for (int i=0; i < size; i++)
          if ( hostname== xml.Receivers[i].hostname ) 
          {
            if ( xml.Receivers[i].Files == null )
              return null;
              
            int num = xml.Receivers[i].Files.Length;
            string [] filenames = new String[num];
            for( int j=0; j<num; j++ )
              filenames[j] = xml.Receivers[i].Files[j].name;
            
            return filenames;            
          }

        return null;
      }
  }
}
