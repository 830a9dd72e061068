/*
 * Keeps an in-memory registry of task records for the process, keyed by task ID, plus a second
 * table from task name to the set of IDs under that name. The static constructor picks the report
 * directory and reloads records saved there by earlier runs. addTask registers new records, the
 * reportStatus and updateStatus methods change records already held, and clearCompletedList prunes
 * finished ones and their files. Every member is static, so all callers share the two tables, and
 * each add or removal goes through both tables so they stay in step.
 */
using System;
using System.Collections;
using System.IO;
using com.cyvilix.common;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;

namespace com.cyvilix.admin.common
{
	public class TaskManager
	{
		static private Hashtable _tasks;
		/// <summary>
		/// Maps a task name to a Hashtable that maps each of its task IDs to itself, used as a set;
		/// AddTaskType fills it and clearCompletedList empties it.
		/// </summary>
		static private Hashtable _taskType;
		static private string _reportDir;


		static TaskManager()
		{
			//create the hashtables
			_tasks = Hashtable.Synchronized(new Hashtable(100));
			// Synchronized makes single calls thread-safe; enumerating these tables is not, unless
			// their SyncRoot is locked, as clearCompletedList does.
			_taskType = Hashtable.Synchronized(new Hashtable(100));

			//load previous taskdata
			_reportDir = "";
			_reportDir = CyvilixConstants.CyvilixHome + Path.DirectorySeparatorChar + "report";
			
			// If creating the report subdirectory fails, reports go straight into the home
			// directory, and loadPreviousTasks then scans that directory's subdirectories instead.
			if (!Directory.Exists(_reportDir)) 
			{
				try
				{
					Directory.CreateDirectory(_reportDir);

				}
				catch (Exception e)
				{
					_reportDir = CyvilixConstants.CyvilixHome;
					Log.Warning("Could create directory for reporting task. Directory path = "+_reportDir + Path.DirectorySeparatorChar + ". Using cyviLix home directory = " + CyvilixConstants.CyvilixHome, e);
				}
			}
			
			// Runs last so the tables and _reportDir are set before any record is read.
			loadPreviousTasks();

		}//end taskmanagement


		static void loadPreviousTasks()
		{
			//read the directory
			if (!Directory.Exists(_reportDir))
			{
				Log.Message("Unable to load previous tasks since the task dir doesn't exist");
				return;
			}

			// Reports are laid out with one subdirectory per task name and one file per task, as
			// the path built in clearCompletedList shows; every file in every subdirectory is
			// tried as a record.
			String[] dirs = Directory.GetDirectories(_reportDir);
			foreach(String s in dirs)
			{
			  String[] fileNames = Directory.GetFiles(s);
			  foreach(String file in fileNames)
			  {
				try
				{
				  // A file that can't be turned into a record is logged and skipped, so one bad
				  // file doesn't stop the rest from loading.
				  TaskRecord task = new TaskRecord(file);
				  task.SuccessCount = task.SuccessCount<0 ? 0 : task.SuccessCount;
				  task.FailureCount = task.FailureCount<0 ? 0 : task.FailureCount;

				  // Any reloaded status other than Completed becomes Interrupted, which also lets
				  // clearCompletedList remove that task.
				  if (task.TaskStatus != "Completed")  
						 	task.TaskStatus = "Interrupted";
								 
				  if (task.SendMode == null || task.SendMode == string.Empty )
					task.SendMode = "Unknown";

				  // If two files carry the same task ID, the one read later replaces the earlier
				  // record.
				  if (_tasks.Contains(task.TaskID))
				  	_tasks.Remove(task.TaskID);

				  _tasks.Add(task.TaskID, task);
				  AddTaskType(task.TaskName, task.TaskID);
				}
				catch (Exception e)
				{
					Log.Warning("File " + file + " could not be read: ", e);
				}
			  }
			}
		}



		/// <summary>
		/// Removes Completed and Interrupted tasks from both tables, deletes their report files,
		/// then drops names left with no IDs. Keys are gathered first because removing from a
		/// Hashtable while enumerating it throws. Each failure is logged and the passes continue.
		/// allCleared turning false marks that at least one step failed.
		/// </summary>
		public static void clearCompletedList()

		{
			// Maps ID to record for the first two passes, then, after being cleared, maps each
			// empty type name to itself for the last two.
			Hashtable completedList = new Hashtable();

			bool allCleared = true;

			//Add the completed tasks to the completed list; the table is locked while it is
			//enumerated, so a task added from another thread meanwhile waits

			lock (_tasks.SyncRoot)
			{
				IEnumerator taskEnum = _tasks.Keys.GetEnumerator();

				while (taskEnum.MoveNext())
				{
					string theKey = taskEnum.Current as string;
					TaskRecord theTask = (TaskRecord) _tasks[theKey];
					if (theTask.TaskStatus == "Completed" || theTask.TaskStatus == "Interrupted" )
					{
						try
						{
						   completedList.Add(theTask.TaskID, theTask);
						}
						catch (Exception e)
						{
							allCleared = false;
							Log.Error("Cyvilix ErrorCode TS1001: TaskManager clearCompletedList. ",e);
						}
					}
				}
			}

			//clear the list

			IEnumerator clearEnum = completedList.Keys.GetEnumerator();

			while (clearEnum.MoveNext())
			{
			  try
			  {  
				string taskIDtobeCleared = clearEnum.Current as string;

				// The task may have been removed by another thread since the locked pass, so it is
				// checked again; its file is still deleted below either way.
				if (_tasks.Contains(taskIDtobeCleared))  
				{
					TaskRecord taskToBeCleared = (TaskRecord) _tasks[taskIDtobeCleared];

					Hashtable taskTypeTaskList;
					if (taskToBeCleared!=null &&
						taskToBeCleared.TaskName!=null &&
						_taskType.Contains(taskToBeCleared.TaskName))
					{
						taskTypeTaskList = (Hashtable) _taskType[taskToBeCleared.TaskName];
						if (taskTypeTaskList.Contains(taskIDtobeCleared))
							taskTypeTaskList.Remove(taskIDtobeCleared);
					}
					_tasks.Remove(taskIDtobeCleared);
				}

				// The record is read from completedList because it may already be gone from
				// _tasks.
				TaskRecord theTask = (TaskRecord) completedList[taskIDtobeCleared];

				//changing the value of task ID in filename, replace All '.' with '_'
				taskIDtobeCleared = taskIDtobeCleared.Replace('.', '_');

				// For example, name Backup and ID host.7 give <reportDir>/Backup/host_7.txt.
				String theFileName = _reportDir + Path.DirectorySeparatorChar +
				theTask.TaskName + Path.DirectorySeparatorChar + taskIDtobeCleared +".txt";

				// File.Delete doesn't throw for a missing file, but a missing directory or refused
				// access does; that is logged, allCleared turns false and the loop goes on.
				File.Delete(theFileName);
			  }
			  catch (Exception e)
			  {
				allCleared = false;
				Log.Error("CyviLix ErrorCode: TS1002. TaskManager clearCompletedList. ",e);
			  }
			}//end while
			
			completedList.Clear();

			//Clear the complete _taskType list, if necessary; locked as above, since a task of a
			//new type adds to it

			lock (_taskType.SyncRoot)
			{
				IEnumerator taskTypeEnum = _taskType.Keys.GetEnumerator();

				while (taskTypeEnum.MoveNext())
				{
				  try
				  {
					string theKey = taskTypeEnum.Current as string;
					Hashtable  theData =  (Hashtable) _taskType[theKey];
					// A name whose ID set is now empty is only queued here, because removing it
					// during the enumeration would break the enumerator.
					if ( theData.Count == 0)
						completedList.Add(theKey,theKey);
				  }
				  catch (Exception e)
			      {
					allCleared = false;
					Log.Error("CyviLix ErrorCode: TS1003. TaskManager clearCompletedList.",e);
				  }
				}
			}
			

			IEnumerator clearTypeEnum = completedList.Keys.GetEnumerator();

			while (clearTypeEnum.MoveNext())
			{
			  try
			  {
				string typeToBeCleared = clearTypeEnum.Current as string;
				if (_taskType.Contains(typeToBeCleared))
					_taskType.Remove(typeToBeCleared);
			  }
			  catch (Exception e)
			  {
				allCleared = false;
				Log.Error("Cyvilix ErrorCode TS1203. TaskManager clearCompletedList.",e);
			  }
			}

			// Thrown only after every pass has run, so whatever could be cleared is already gone.
			if (!allCleared)
				throw new CyvilixException ("Unable to clear files.  CyviLix ErrorCode: TS1013.\n\t User may not have sufficient permissions.\n\tTry manually deleting files in " + CyvilixConstants.CyvilixHome + "\\report");

		}
		
		/// <summary>
		/// These getters hand out the live tables and their key and value views, so callers see
		/// later changes and must lock SyncRoot to enumerate them.
		/// </summary>
		public static ICollection getTaskIDList()
		{
			return _tasks.Keys;
		}

		public static ICollection getTasksList()
		{
			return _tasks.Values;
		}
		public static Hashtable getListByType()
		{
			return _taskType;
		}
		public static ICollection getTaskTypeList()
		{
			return _taskType.Keys;
		}

		public static ICollection getTaskIDListByType(string name)
		{
			// The name must be a key of the type table; otherwise the lookup gives null and
			// reading Keys throws NullReferenceException.
			return ((Hashtable) _taskType[name]).Keys;
		}

		public static TaskRecord getTaskDataByID(string taskID)
		{
			return (TaskRecord) _tasks[taskID];
		}

		public static void addTask(TaskRecord data)
		{
			Log.Message("Task added for management. " + data.TaskID);

			// Removing first lets a record with a known ID replace the old one, where Add alone
			// would throw on the duplicate key.
			if (_tasks.Contains(data.TaskID))
				_tasks.Remove(data.TaskID);

			_tasks.Add(data.TaskID,data);
			AddTaskType(data.TaskName, data.TaskID);
		}

		public static TaskRecord getStatus(string id)
		{
		   if (_tasks[id] == null)
			  return null;
		   else
			  return (TaskRecord) _tasks[id];		
		}

		public static void updateStatus (string id, string newStatus)
		{
		   // An unknown ID is only logged; no record is created.
		   TaskRecord data = (TaskRecord) _tasks[id];
		   if (data != null)
			   data.TaskStatus = newStatus;
		   else
			Log.Warning("No TASK report data found for ID = " + id, null);
		}
		

		//No maintenance.  just report to the right TaskData object.
		public static void reportStatus(TaskRecord taskRecord)
		{
			// The incoming record is merged into the one held in the table rather than stored
			// itself, and the GUI refresh runs even when the ID is unknown.
			TaskRecord taskDataInMap = (TaskRecord) _tasks[taskRecord.TaskID];
			if (taskDataInMap != null)
			  taskDataInMap.reportStatus(taskRecord);
			else
			  Log.Warning("Can't report status for task ID = "+ taskRecord.TaskID + " and task type = " + taskRecord.TaskName, null);

			GUILog.refreshTaskReport(taskRecord.TaskID);
		}

		public static void reportStatus(String taskID, String taskName, String senderHostname, String status, String exceptionMessage, String exceptionTrace, string results )
		{
			TaskRecord task = (TaskRecord) _tasks[taskID];
			// Passes _reportDir along with the details, so the held record receives the directory
			// for its report.
			if (task != null)
			    task.reportStatus (_reportDir, senderHostname, status, exceptionMessage, exceptionTrace, results);
			else
			  Log.Warning("Can't report status for task ID = "+ taskID + " and task type = " + taskName, null);

	   		GUILog.refreshTaskReport(taskID);
		}

		private static void AddTaskType(String taskName, string taskID)
		{
			// Example: adding IDs a.1 and a.2 under the name Backup leaves _taskType[Backup]
			// holding {a.1, a.2}; adding a.1 again changes nothing.
			if (_taskType.ContainsKey(taskName))
			{
				Hashtable IDList = (Hashtable) _taskType[taskName];

				if (!IDList.Contains(taskID))
					IDList.Add(taskID,taskID);
			}
			else
			{
				Hashtable IDList = new Hashtable();
				IDList.Add(taskID,taskID);
				_taskType.Add(taskName,IDList);
			}
		}
	}	//end class
}	//end namespace
