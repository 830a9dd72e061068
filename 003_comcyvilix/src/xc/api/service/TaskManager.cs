/*
 * A process-wide table of task records keyed by task ID, wrapped by Hashtable.Synchronized so
 * single reads and writes are thread-safe. getStatus returns null for an unknown ID.
 */
using System.Collections;

using com.cyvilix.common;

namespace com.cyvilix.xc.api.service
{
				public class TaskManager
				{
								private static Hashtable _tasks = Hashtable.Synchronized(new Hashtable(100));

								private TaskManager () {
												
								}

								public static TaskRecord getStatus (string id) {
												if (_tasks [id] == null)
																return null;
												else
																return (TaskRecord)_tasks [id];
								}

								public static void addStatus (TaskRecord data) {
												if (data == null)
																return;
												// A record with an existing ID replaces the earlier
												// one. A null TaskID makes the indexer throw
												// ArgumentNullException.
												_tasks [data.TaskID] = data;
								}

								public static void removeStatus (string id) {
												if (_tasks [id] == null)
																return;
												_tasks.Remove (id);
								}
				}
}
