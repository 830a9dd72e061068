/*
 * Shared settings for the program. The const members are fixed names: task and connection status
 * strings, protocol names, task types, originator tags and element names. The static fields can be
 * changed at run time and are seen by the whole process with no locking. They include host and
 * admin addresses and ports, buffer sizes, the queue capacity and the chosen send and receive
 * protocols. Log builds its file path from CyvilixHome, and RemoteEndPoint puts HostName in place
 * of local names.
 */
using System;

namespace com.cyvilix.common
{
	public class CyvilixConstants
	{
		public const String AgentServiceName = "LorleNex";
		public const int AgentTCPListenerPort = 65000;

		public const String TASK_STATUS_QUEUED = "Queued";
		public const String TASK_STATUS_IN_PROCESS = "In Process";
		public const String TASK_STATUS_AWAITING_REPLY = "Reply Pend";
		public const String TASK_STATUS_COMPLETED = "Completed";
		public const String TASK_STATUS_INTERRUPTED = "Interrupted";
		public const String Success = "Success";
		public const String Failure = "Failure";
		/// <summary>
		/// Read once when the class is first initialized, so it holds the working directory of that
		/// moment; later changes to the current directory do not affect it.
		/// </summary>
		public static String CyvilixHome = System.IO.Directory.GetCurrentDirectory();
		public static int JobQueueCapacity = 5;
		public const String PROTOCOL_MCAST = "multicast";
		public const String PROTOCOL_PGM = "PGM";
		public const String PROTOCOL_TCP = "tcp";
		public const String PROTOCOL_P2P_CHAIN = "P2PChain";
		/// <summary>
		/// Static rather than const, so code can switch the role or protocols at run time; the
		/// defaults are not an admin, and TCP in both directions.
		/// </summary>
		public static bool IsAdmin = false;
		public static String AgentReceiveProtocol = PROTOCOL_TCP;
		public static String AgentSendProtocol = PROTOCOL_TCP;
		public static String AdminIPAddress = null;
		public static String AdminHostName = null;
		public static int AdminListeningPort = 65001;
		public static String HostIPAddress = null;
		public static String HostName = null;
		public static int HostListeningPort = 0;
		public static int BufferLength = 64320;
		public static int MulticastMTU = 1340;
		public static String McastAddress = "";
		public static int McastPort = 0;
		public static String PGMAddress = "";
		public static int PGMPort = 0;
		public static int P2pChainPort = 0;
		/// <summary>
		/// Taken from the TEMP environment variable at class initialization; it is null when that
		/// variable is not set.
		/// </summary>
		public static String CyvilixTempFolder = System.Environment.GetEnvironmentVariable("TEMP");
		public const String OriginatorAdmin = "Admin";
		public const String OriginatorAgent = "Agent";
		public const String OriginatorServiceClient = "ServiceClient";
		public const String STATUS_ONLINE = "Online";
		public const String STATUS_ACTIVE = "Active";
		public const String STATUS_NOAGENT = "NoRemoteAgent";
		public const String STATUS_IDLE = "Idle";
		public const String STATUS_OFFLINE = "Offline";
		public const String COPY_FILE_TASK = "FileCopy";
		public const String BULK_COPY_TASK = "BulkFileCopy";
		public const String PRE_REGISTER_TASK = "PreRegister";
		public const String REGISTER_WITH_ADMIN = "TcpPing";
		public const String COMMAND_TASK = "CommandType";
		public const String ExeInstall = "exe";
		public const String MsiInstall = "msi";
		public const String StatusQuery = "Query";
		public const String CLIENT_RESTART_TASK = "ClientRestart";
		public const String LIST_FILES_TASK = "ListFiles";
		public const String DELETE_FILES_TASK = "DeleteFiles";
		public const String CYVILIX_XCONSOLE_SERVICE = "cyviLix XConsole Service";
		public const String AgentUpdateDLLName = "draveNexUpdate";
		public const String AdminUpdateURL = "http://www.updates.example/3C46C7E89";
		public const String AdminUpdateDLLName = "cyviLixUpdate";
		public const String CompanyElement = "Company";
		public const String ExpiryDateElement = "ExpiryDate";
		public const String HKeyElement = "Hkey";
		public const String HashLengthElement = "Hlen";
		public const String AgentCountElement = "AgentCount";
	}
}
