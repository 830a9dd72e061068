using System;

namespace com.cyvilix.common
{
    /* 
     * This class defines/holds constants that are common
     * across the Admin/Agent subsystems.
     */
    public class CyvilixConstants
    {
        //Name that Agent/Admin service will have.
        public const string AgentServiceName = "LorleNex";
        public static string CyvilixHome = System.IO.Directory.GetCurrentDirectory();
        public const int AgentTCPListenerPort = 65000;
        public static int JobQueueCapacity = 5;
        // for running in a client mode (for future use)
        public static bool IsAdmin = false;
        public const string TASK_STATUS_QUEUED = "Queued"; //waiting in the agent's receive queue
        public const string TASK_STATUS_IN_PROCESS = "In Process";// being processed by the agent
        public const string TASK_STATUS_AWAITING_REPLY = "Reply Pend";// admin is waiting for a response from the agent.
        public const string TASK_STATUS_COMPLETED = "Completed";//agent has completed, in admin - acknowledged.
        public const string TASK_STATUS_INTERRUPTED = "Interrupted";//agent couldn't complete the task - some error occurred.

        /* Response statuses */
        public const string Success = "Success";
        public const string Failure = "Failure";

        /* Communication Protocols Supported */
        public const string PROTOCOL_MCAST = "multicast";
        public const string PROTOCOL_PGM = "PGM";
        public const string PROTOCOL_TCP = "tcp";
        public const string PROTOCOL_P2P_CHAIN = "P2PChain";
        // Address on which admin should send/receive packets.
        public static string AgentReceiveProtocol = PROTOCOL_TCP;
        public static string AgentSendProtocol = PROTOCOL_TCP;
        public static String AdminIPAddress = null;
        public static String AdminHostName = null;
        public static int AdminListeningPort = 65001;
        /*Agent IP address, host name and port*/
        public static String HostIPAddress = null;
        public static String HostName = null;
        public static int HostListeningPort = 0;// this would be populated at run time by choosing a first available port.
        public static int BufferLength = 64320; // (8 x 8040) --> This value is used while sending stream data.
        public static int MulticastMTU = 1340; // (536 + 804); The value 1340 gave better performance
        public static string McastAddress = "";
        public static int McastPort = 0; // set by the agent
        public static string PGMAddress = "";
        public static int PGMPort = 0; // set by the agent
        public static int P2pChainPort = 0; // set by agent
        // Originators.
        public const string OriginatorAdmin = "Admin";
        public const string OriginatorAgent = "Agent";
        public const string OriginatorServiceClient = "ServiceClient";
        // Agent statuses
        public const string STATUS_ONLINE = "Online";
        public const string STATUS_ACTIVE = "Active";
        public const string STATUS_NOAGENT = "NoRemoteAgent";
        public const string STATUS_IDLE = "Idle";
        public const string STATUS_OFFLINE = "Offline";
        // These should match the task type (display name) in the task library.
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

        public const string CYVILIX_XCONSOLE_SERVICE = "cyviLix XConsole Service";

        public static string CyvilixTempFolder = System.IO.Path.GetTempPath();

        //Update DLL Names

        public const string AgentUpdateDLLName = "draveNexUpdate";
        public const string AdminUpdateURL = "http://www.product-updates.example/3C46C7E89";
        public const string AdminUpdateDLLName = "cyviLixUpdate";

        //License File

        public const string CompanyElement = "Company";
        public const string ExpiryDateElement = "ExpiryDate";
        public const string HKeyElement = "Hkey";
        public const string HashLengthElement = "Hlen";
        public const string AgentCountElement = "AgentCount";
    }
}
