using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using com.cyvilix.agent;

namespace com.cyvilix.common
{
	/// <summary>
	/// The agent's handler of one framed record from the admin: it carries out the task and reports.
	/// A tcp task is answered on its own socket; a multicast, PGM or P2P chain task is reported
	/// through the TCPClient queue.
	/// </summary>
	public class XMLStreamParser
	{
		private Stream _stream;
		private Socket _client;
		private TaskRecord _record;
		private TaskHandler _handler = TaskHandler.getInstance();
		private bool nowait;

		/// <summary>
		/// A tcp connection: the record is handled on a pool thread, so the listener keeps accepting.
		/// </summary>
		public XMLStreamParser(Stream sourceStream, object record) : this(sourceStream, record, false)
		{
		}

		/// <summary>
		/// nowait handles the record on the calling thread, which reads the transport's stream in order.
		/// </summary>
		public XMLStreamParser(Stream sourceStream, object record, bool nowait)
		{
			_stream = sourceStream;
			this.nowait = nowait;
		}

		public void Start(Socket client)
		{
			_client = client;
			Start();
		}

		public void Start()
		{
			if (nowait)
				handleStream(null);
			else
				ThreadPool.QueueUserWorkItem(new WaitCallback(handleStream));
		}

		private void handleStream(object stateInfo)
		{
			try
			{
				_record = new TaskRecord(_stream);
				Log.Message("Received from admin: " + _record.ReportAsString());
				try
				{
					handleTask();
				}
				catch (Exception e)
				{
					Log.Error("Cyvilix ErrorCode AXSP1002: Task " + _record.TaskName + " id: " + _record.TaskID + " failed", e);
					if (_record.ShouldReply)
						_handler.UpdateExceptionReportTask(_record, CyvilixConstants.Failure, e.Message, e.StackTrace);
					else
						_handler.AddExceptionReportTask(_record, CyvilixConstants.Failure, e.Message, e.StackTrace);
				}

				if (_record.ShouldReply)
				{
					_record.SenderHostname = CyvilixConstants.HostName;
					_record.SenderIP = CyvilixConstants.HostIPAddress;
					_record.SenderPort = CyvilixConstants.HostListeningPort;
					_record.FlushXml(_stream);
				}
			}
			catch (Exception e)
			{
				Log.Error("Cyvilix ErrorCode AXSP1001: Exception while reading or answering a task", e);
			}
			finally
			{
				if (_client != null)
					_client.Close();
			}
		}

		private void handleTask()
		{
			switch (_record.TaskName)
			{
				case CyvilixConstants.REGISTER_WITH_ADMIN:
					registerAdmin();
					break;
				case CyvilixConstants.COPY_FILE_TASK:
				case CyvilixConstants.BULK_COPY_TASK:
					saveFile(_record.CopyFileRemoteDir + Path.DirectorySeparatorChar + _record.CopyFileName);
					reportStatus(CyvilixConstants.Success, null);
					break;
				case CyvilixConstants.COMMAND_TASK:
					string installer = CyvilixConstants.CyvilixTempFolder + Path.DirectorySeparatorChar + _record.InstallFileName;
					saveFile(installer);
					CommandHelper command = new CommandHelper(null, installer, _record.UnInstallSoftwareName,
						_record.CommandType, _record.Arguments, _record.IsInstall);
					command.processCommand();
					_record.Result = command.Result;
					reportStatus(CyvilixConstants.Success, command.Result);
					break;
				case CyvilixConstants.LIST_FILES_TASK:
					string[] files = Directory.GetFiles(_record.ListFilesDirName);
					_record.reportFiles(files);
					reportStatus(CyvilixConstants.Success, String.Join("\n", files));
					break;
				case CyvilixConstants.DELETE_FILES_TASK:
					File.Delete(_record.DeleteFileName);
					reportStatus(CyvilixConstants.Success, null);
					break;
				case CyvilixConstants.CLIENT_RESTART_TASK:
					DraveNex.GetInstance().ReStartTCPListener();
					DraveNex.GetInstance().ReStartTCPClient();
					reportStatus(CyvilixConstants.Success, null);
					break;
				default:
					throw new CyvilixException("Cyvilix ErrorCode AXSP1003: Task " + _record.TaskName + " is not supported");
			}
		}

		/// <summary>
		/// The admin names itself in Sender and its transports in RegisterAdmin.
		/// </summary>
		private void registerAdmin()
		{
			TCPClient.GetInstance().SetAdminInfo(_record.SenderIP, _record.SenderPort);
			TCPClient.GetInstance().SetAdminHostname(_record.SenderHostname);

			CyvilixConstants.McastAddress = _record.McastAddress;
			CyvilixConstants.McastPort = _record.McastPort;
			CyvilixConstants.PGMAddress = _record.PGMAddress;
			CyvilixConstants.PGMPort = _record.PGMPort;
			CyvilixConstants.P2pChainPort = _record.P2pChainPort;

			MulticastListener.GetInstance().Initialize(CyvilixConstants.McastAddress, CyvilixConstants.McastPort);
			PGMListener.GetInstance().Initialize(CyvilixConstants.PGMAddress, CyvilixConstants.PGMPort);
			P2pChainListener.GetInstance().Initialize(CyvilixConstants.P2pChainPort);

			ActivityTimer.updateTicks();
			_record.AgentVersion = AutoUpdater.GetThisVersion();
			reportStatus(CyvilixConstants.Success, null);
		}

		/// <summary>
		/// tcp: the status goes into the record that is sent back. Otherwise a report is queued to
		/// TCPClient, with the result when there is one.
		/// </summary>
		private void reportStatus(string status, string result)
		{
			if (_record.ShouldReply)
				_handler.updateStatus(_record, status);
			else if (result == null)
				_handler.addCopyFileReportTask(_record, status);
			else
				_handler.addInstallFileReportTask(_record, status, result);
		}

		/// <summary>
		/// Writes the CopyFile@FileSize bytes that follow the record to path. They are read to the end
		/// even when the file can't be written, so the stream stays in step with the sender.
		/// </summary>
		private void saveFile(string path)
		{
			long left = _record.CopyFileSize;
			byte[] buffer = new byte[CyvilixConstants.BufferLength];
			Exception error = null;
			FileStream file = null;
			try
			{
				file = new FileStream(path, FileMode.Create);
			}
			catch (Exception e)
			{
				error = e;
			}
			while (left > 0)
			{
				int read = _stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
				if (read <= 0)
					throw new EndOfStreamException("Cyvilix ErrorCode AXSP1004: " + left + " bytes of " + path + " missing");
				if (file != null)
					file.Write(buffer, 0, read);
				left -= read;
			}
			if (file != null)
				file.Close();
			if (error != null)
				throw error;
		}
	}
}
