using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;

using com.cyvilix.admin.common;

namespace com.cyvilix.common
{
	/// <summary>
	/// The admin's handler of one framed record: what arrives at its listener from agents and
	/// from the XConsole API, and an agent's reply to a task on the same socket.
	/// </summary>
	public class XMLStreamParser
	{
		private Stream _stream;

		/// <summary>
		/// sentRecord is the task whose reply is read; its ID finds it in TaskManager.
		/// </summary>
		public XMLStreamParser(Stream sourceStream, TaskRecord sentRecord)
		{
			_stream = sourceStream;
		}

		/// <summary>
		/// The socket is closed even when reading or handling the record throws.
		/// </summary>
		public void Start(Socket client)
		{
			try
			{
				Start();
			}
			finally
			{
				client.Close();
			}
		}

		/// <summary>
		/// Handles exactly one record from the stream per call.
		/// </summary>
		public void Start()
		{
			TaskRecord record = new TaskRecord(_stream);
			Log.Message("Admin received: " + record.ReportAsString());

			// The originator is tested first, so a service client's record never counts as an
			// agent registration or a status report.
			if (record.Originator == CyvilixConstants.OriginatorServiceClient)
				handleServiceClient(record);
			else if (record.TaskName == CyvilixConstants.REGISTER_WITH_ADMIN)
			{
				RemoteEndPoint agent = (RemoteEndPoint)record.SenderHostname;
				// The agent is made active before its ticks are updated.
				RemoteEndPointHandler.GetInstance().addToActiveList(agent);
				ActivityTimer.updateTicks(agent);
			}
			else
				TaskManager.reportStatus(record);
		}

		private void handleServiceClient(TaskRecord request)
		{
			TaskHandler handler = TaskHandler.GetInstance();
			string[] hosts = request.GetReceivers();
			// With no receivers in the request, null is handed on to the task handler.
			ArrayList receivers = hosts == null ? null : new ArrayList(hosts);

			switch (request.TaskName)
			{
				// Both copy tasks go to AddCopyFileTask, with TaskName telling them apart.
				case CyvilixConstants.COPY_FILE_TASK:
				case CyvilixConstants.BULK_COPY_TASK:
					handler.AddCopyFileTask(request.TaskID, request.TaskName, request.CopyFileName, request.CopyFileLocalDir,
						request.CopyFileRemoteDir, request.SendMode, receivers);
					break;
				case CyvilixConstants.LIST_FILES_TASK:
					handler.AddListFilesCommandTask(request.TaskID, request.ListFilesDirName, request.SendMode, receivers);
					break;
				case CyvilixConstants.DELETE_FILES_TASK:
					handler.AddDeleteFilesCommandTask(request.TaskID, request.DeleteFileName, request.SendMode, receivers);
					break;
				case CyvilixConstants.COMMAND_TASK:
					// A status query is answered on the same stream; an unknown task ID gets no
					// reply.
					if (request.CommandType == CyvilixConstants.StatusQuery)
					{
						TaskRecord status = TaskManager.getStatus(request.TaskID);
						if (status != null)
							status.FlushXml(_stream);
					}
					else
						handler.AddCyvilixWMIInstallComandTask(request.TaskID, request.InstallFilePath, request.IsInstall,
							request.UnInstallSoftwareName, request.SendMode, request.Arguments, request.CommandType, receivers);
					break;
				default:
					// An unknown request gets no reply on the stream.
					Log.Warning("Cyvilix ErrorCode XSP1001: Unknown request " + request.TaskName + " from a service client", null);
					break;
			}
		}
	}
}
