/*
 * A single shared FIFO queue holds the outgoing `Task` objects and is guarded by `Monitor` on the
 * queue object. The producer methods build report or registration tasks stamped with this host's
 * IP and name, then enqueue them. `TCPClient`'s worker thread consumes them through
 * `RemoveNextTask`, which waits while the queue is empty. `getInstance` must run before any other
 * member, because its constructor creates the queue. The update methods only change `TaskRecord`
 * fields in place and queue nothing.
 */
using System;
using System.Collections.Generic;
using com.cyvilix.common;
using System.Collections;
using System.Threading;

namespace com.cyvilix.agent
{
    public class TaskHandler
    {
        private static TaskHandler _instance = null;
        /// <summary>
        /// This is static but is assigned in the constructor, so it stays null until the first
        /// `getInstance`.
        /// </summary>
        private static Queue _taskQueue = null;

        private TaskHandler()
        {
            // The capacity is only the starting size; a `Queue` grows as items are added.
            _taskQueue = new Queue(CyvilixConstants.JobQueueCapacity);
        }
        public static TaskHandler getInstance()
        {
            // Locking on the type ensures that two threads cannot each build an instance and swap
            // out `_taskQueue`.
            lock (typeof(TaskHandler))
            {
                if (_instance == null)
                {
                    _instance = new TaskHandler();
                }
            }
            return _instance;
        }


        public Task RemoveNextTask()
        {
            Task ret = null;

            try
            {
                Monitor.Enter(_taskQueue);

                if (_taskQueue.Count > 0)
                {
                    // `as Task` yields null for any item that is not a `Task`.
                    ret = _taskQueue.Dequeue() as Task;
                }
                else
                {
                    // `Wait` releases the lock until `AddTask` pulses, then this call returns
                    // null. For example, with an empty queue the consumer waits, an add pulses,
                    // this call returns null, and the caller's next call dequeues the task.
                    Monitor.Wait(_taskQueue);
                }
            }
            finally
            {
                // The lock is released even if the dequeue throws.
                Monitor.Exit(_taskQueue);
            }
            return ret;
        }
        public void AddTask(Task task)
        {
  
            try
            {
                Monitor.Enter(_taskQueue);
                // `Contains` compares with `Task.Equals`, so an item that is already queued is not
                // added twice.
                if (!_taskQueue.Contains(task))
                    _taskQueue.Enqueue(task);
                // The queue is pulsed even when a duplicate was skipped; the woken consumer just
                // gets null and calls again.
                Monitor.Pulse(_taskQueue);
            }
            finally
            {
                Monitor.Exit(_taskQueue);
            }
        }



        #region Comp Status Methods     

        //Comp Status


        public void UpdateExceptionReportTask(TaskRecord taskRecord, string status, string message, string trace)
        {
            // A null record is ignored.
            if (taskRecord == null) return;

            taskRecord.SenderTaskStatus = status;
            taskRecord.ExceptionMessage = message;
            taskRecord.ExceptionTrace = trace;
        }
        public void AddExceptionReportTask(TaskRecord taskRecord, string status, string message, string trace)
        {
            // Builds a new task that copies the record's ID and name, so the status and exception
            // details reach the admin when `Run` sends it.
            Task newTask = new Task();
            newTask.SenderIP = CyvilixConstants.HostIPAddress;
            newTask.SenderHostname = CyvilixConstants.HostName;
            newTask.TaskID = taskRecord.TaskID;
            newTask.TaskName = taskRecord.TaskName;
            newTask.SenderTaskStatus = status;

            newTask.ExceptionMessage = message;
            newTask.ExceptionTrace = trace;
            AddTask(newTask);
           
        }

        public void AddAdminRegisterTask(String id, string status)
        {
            Task newTask = new Task();
            newTask.SenderIP = CyvilixConstants.HostIPAddress;
            newTask.SenderHostname = CyvilixConstants.HostName;
            newTask.TaskID = id;
            // The task name marks this as a registration with the admin.
            newTask.TaskName = CyvilixConstants.REGISTER_WITH_ADMIN;
            newTask.SenderTaskStatus = status;
            // The registration carries this agent's version.
            newTask.AgentVersion = AutoUpdater.GetThisVersion();

            AddTask(newTask);

        }
        
        public void updateStatus(TaskRecord taskRecord, string status)
        {
            // Changes the record in place; nothing is queued.
            taskRecord.SenderTaskStatus = status;

        }

        public void addCopyFileReportTask(TaskRecord taskRecord, string status)
        {
            Log.Message("Adding task " + taskRecord.TaskID + " to copy file report task reporting");
            // This check only adds a log line; multicast and other modes are queued the same way.
            if (taskRecord.SendMode.Equals(CyvilixConstants.PROTOCOL_MCAST))
                Log.Message("CPCHKP4 adding to queue mcast report " + taskRecord.TaskID);

            Task currentTask = new Task();
            currentTask.SenderIP = CyvilixConstants.HostIPAddress;
            currentTask.SenderHostname = CyvilixConstants.HostName;
            currentTask.TaskID = taskRecord.TaskID;
            currentTask.TaskName = taskRecord.TaskName;
            currentTask.SenderTaskStatus = status;
            AddTask(currentTask);
        }

        public void addInstallFileReportTask(TaskRecord taskRecord, string status, string result)
        {
            Task currentTask = new Task();
            currentTask.SenderIP = CyvilixConstants.HostIPAddress;
            currentTask.SenderHostname = CyvilixConstants.HostName;
            currentTask.TaskID = taskRecord.TaskID;
            currentTask.TaskName = taskRecord.TaskName;
            currentTask.SenderTaskStatus = status;
            // Unlike the copy report, the install report also carries a result string.
            currentTask.Result = result;
            AddTask(currentTask);
        }
        #endregion 
    }

}
