using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using com.cyvilix.common;
using System.Security;

namespace com.cyvilix.admin.common
{
	/// <summary>
	/// This class is for creating Xml which will have host names and user can
	/// ping those hosts
	/// </summary>
	internal class XmlAdminConfig
	{
        /// <summary>
        /// Built once and shared, because constructing an XmlSerializer is expensive.
        /// </summary>
        private static XmlSerializer ser = new XmlSerializer(typeof(XmlConfigStatus));
        private static XmlConfigStatus xml = null;
        private static string xmlFileName = null;

		public static string Originator
		{
			// These getters dereference xml unchecked. They rely on the static constructor having
			// loaded or created the config.
			get { return xml.updateStatus.originator; }
		}

		public static string PatchFilename
		{
			get {return xml.updateStatus.patch.patchFilename;}
		}

		public static string PatchUrl
		{
			get {return xml.updateStatus.patch.patchUrl;}
		}

		public static string Filename
		{
			get {return xmlFileName;}
		}

		public static long ActivityTimeout
		{
			get {return xml.activityTimeout;}
		}


        private XmlAdminConfig()
        {
        }
		
		// Static constructor used to determine file name to open
		// and then call open file.  The config file lives in the
		// config directory below the cyviLix home directory.
        static XmlAdminConfig()
        {
            // First get working path
			string path = CyvilixConstants.CyvilixHome +
				Path.DirectorySeparatorChar + "config";

			if (!Directory.Exists(path)) 
			{
				try
				{
					Directory.CreateDirectory(path);

				}
				catch (Exception e)
				{
					path = CyvilixConstants.CyvilixHome;
					Log.Warning("Could create directory for storing configfile. Directory path = "+path+ ". Using cyviLix home directory = " + CyvilixConstants.CyvilixHome, e);

				}
			}
			
			xmlFileName = path + Path.DirectorySeparatorChar + "quabeRelConfig.xml";


            // If the file exists then load it otherwise
            // create a default one
            if (File.Exists(xmlFileName))
            {
                try
                {
                    // A file that is gone or can't be read, such as one cut short by an
                    // interrupted rewrite, falls back to defaults.
                    OpenXml();
                }
                catch (Exception)
                {
                    CreateStatusStream();
                }
             }
            else
            {
                CreateStatusStream();
            }


			// A loaded file without PGM settings gets defaults here. These setters also update
			// CyvilixConstants and rewrite the file.
			if (PGMAddress==null)
				PGMAddress = "224.0.0.20";
			if (PGMPort == 0)
				PGMPort = 9245;

		}
		
		public static int NextUpdate
		{
			get {return xml.updateStatus.nextUpdate;}

			set
			{
				xml.updateStatus.nextUpdate = value;
				// Every setter rewrites the whole file immediately.
				FlushXml();
			}
			
		}

		public static PingHostName[] Hosts
		{
			get {return xml.PingHostNames;}

			set
			{
				xml.PingHostNames = value;
				FlushXml();
			}
			
		}

		public static bool HideOnMinimized
		{
			get {return xml.hideOnMinimized;}

			set
			{
				xml.hideOnMinimized = value;
				FlushXml();
			}
			
		}

		public static bool DisablePing
		{
			get {return xml.disablePing;}

			set
			{
				xml.disablePing = value;
				FlushXml();
			}
			
		}

		public static IPAndMask[] Masks
		{
			get {return xml.IPAndMasks;}

			set
			{
				xml.IPAndMasks = value;
				FlushXml();
			}
			
		}

		public static void DeleteHost(string host)
		{
			if (xml.PingHostNames == null)
				return;

			try
			{
				// A single-entry list becomes empty. If host is not present, the copy overruns
				// temp, and the exception is caught below, leaving list and file unchanged.
				PingHostName[] temp = new PingHostName[xml.PingHostNames.Length -1];
				int j = 0;

				for (int i=0; i<xml.PingHostNames.Length;i++)
				{
					if (xml.PingHostNames[i].ip != host)
					{
						temp[j++] = xml.PingHostNames[i];
					}
				}

				xml.PingHostNames= temp;
			
				FlushXml();
			}
            catch (Exception e)
			{
				Log.Error("Cyvilix ErrorCode XMAC 2387: ", e);
			}
		}


		public static void AddHost(string host)
		{
			if (xml.PingHostNames == null)
			{
				xml.PingHostNames = new PingHostName[1];
				xml.PingHostNames[0].ip = host;

				FlushXml();
			}
			else
			{
				int i = 0;
				// Comparison is exact string equality. A duplicate returns without rewriting the
				// file.
				while (i<xml.PingHostNames.Length)
				{
					if (host == xml.PingHostNames[i].ip)
					{
						//duplicate

						return;
					}

                    i++;
				}

				PingHostName[] temp = new PingHostName[xml.PingHostNames.Length+1];

				System.Array.Copy(xml.PingHostNames, 0, temp, 0, xml.PingHostNames.Length);

				temp[xml.PingHostNames.Length].ip = host;

				xml.PingHostNames = temp;
			
				FlushXml();
			}

		}


		/// <summary>
		/// Returns false for an exact duplicate ip/mask pair. It returns true after appending even
		/// if the file write fails, because FlushXml only logs.
		/// </summary>
		public static bool AddIPAndMask (string ip, string mask)
		{

			int length = 0;

			if (xml.IPAndMasks != null)
			{
				length = xml.IPAndMasks.Length;

				for (int i=0; i<length; i++)
					if (ip == xml.IPAndMasks[i].ip && 
						mask == xml.IPAndMasks[i].mask)
						return false;
			}

			IPAndMask[] temp = new IPAndMask[length+1];

			if (xml.IPAndMasks != null)
				System.Array.Copy(xml.IPAndMasks, 0, temp, 0, length);

			temp[length].ip = ip;
			temp[length].mask = mask;

			xml.IPAndMasks = temp;

			FlushXml();

			return true;
		
		}

		public static string McastAddress
		{
			set {xml.transportParams.mcastAddress = value;
				// The value is mirrored into CyvilixConstants so running code sees it without a
				// reload.
				CyvilixConstants.McastAddress = value;
				FlushXml();
			}

			get {return xml.transportParams.mcastAddress;}
		}

		public static int McastPort
		{
			set {xml.transportParams.mcastPort = value;
				CyvilixConstants.McastPort = value;
				FlushXml();
			}

			get {return xml.transportParams.mcastPort;}
		}

		public static string PGMAddress
		{
			set {xml.transportParams.pgmAddress = value;
				CyvilixConstants.PGMAddress = value;
				FlushXml();
			}

			get {return xml.transportParams.pgmAddress;}
		}

		public static int PGMPort
		{
			set {xml.transportParams.pgmPort = value;
				CyvilixConstants.PGMPort = value;
				FlushXml();
			}

			get {return xml.transportParams.pgmPort;}
		}

		public static int	P2pChainPort
		{
			set {xml.transportParams.p2pChainPort = value;
				CyvilixConstants.P2pChainPort = value;
				FlushXml();
			}

			get {
                // A value of 0 counts as unset. Reading it stores 9235 through the setter, which
                // also rewrites the file.
                if (xml.transportParams.p2pChainPort == 0)
                    P2pChainPort = 9235;
                return xml.transportParams.p2pChainPort;}
		}

		public static int	HostListeningPort
		{
			set {xml.transportParams.hostListeningPort = value;
				CyvilixConstants.HostListeningPort = value;
				FlushXml();
			}

			get {return xml.transportParams.hostListeningPort;}
		}

#region Xml utilities

		

        //Methods to open and create Xml which holds program
        //status and commands

        // Open the file and deserialize it.   
        private static void OpenXml()
        {
            using (TextReader reader = new StreamReader(xmlFileName))
            {
                xml = (XmlConfigStatus)ser.Deserialize(reader);
            }
        }

        //Method to write out a default file if one doesn't exist
        private static void CreateDefaultXml()
        {

            try
            {

                xml = new XmlConfigStatus();
                xml.transportParams.mcastPort = 9925;
				xml.transportParams.mcastAddress = "224.0.0.10";
			    xml.transportParams.pgmPort = 9945;
                xml.transportParams.pgmAddress = "224.0.0.20";
				xml.transportParams.hostListeningPort = 65001;
				xml.transportParams.p2pChainPort = 9235;
                xml.updateStatus.nextUpdate = 1;
				xml.updateStatus.patch.patchFilename  = "cyviLixUpdate";
				xml.updateStatus.patch.patchUrl = "http://www.vendor.example/3C46C7E89";
				xml.updateStatus.bitsJob = string.Empty;
				xml.activityTimeout = 180; //seconds
				xml.hideOnMinimized = true;
				xml.disablePing = false;

				// originator is the entry assembly's public key token in hex without hyphens; for
				// example, bytes 0A 1B give "0A1B". An unsigned executable has an empty token and
				// is rejected.
				Assembly asmbly = Assembly.GetEntryAssembly();
				byte[] token = asmbly.GetName().GetPublicKeyToken();
				string hexTok = BitConverter.ToString(token).Replace("-", String.Empty);
				if (hexTok == string.Empty)
					throw new SecurityException("Exe assembly must be strong named to produce a default UpdateStaus.xml file.");
				xml.updateStatus.originator = hexTok;

            }
			catch (Exception e)
			{
				Log.Message ("XMAC2001: " + e.Message);
				Log.Error ("Cyvilix ErrorCode XMAC2001: ", e);
				// Logged and rethrown, so a failed default makes the static constructor fail.
				throw e;
			}
        }

        // If the file do not exist create the XML stream and write the xml
        // out to a file
        private static void CreateStatusStream()
        {
            CreateDefaultXml();
            // The default is written to disk at once, so the next start loads it instead of
            // rebuilding it.
            FlushXml();
        }

        // Create XML and persist it out
        private static void FlushXml()
        {
            try
            {
                // StreamWriter overwrites the file. Write errors are only logged, leaving memory
                // and disk out of step.
                using (TextWriter writer = new StreamWriter(xmlFileName))
                {
                    ser.Serialize(writer, xml);
                }
            }
            catch (Exception e)
            {
				Log.Error ("Cyvilix ErrorCode XMAC 2002: XmlAdminConfig.FlushXML: ",e);
            }
        }
#endregion
	}

	/// <summary>
	/// These XML names must match existing config files; renaming any of them stops those files
	/// from loading.
	/// </summary>
	[XmlRoot("lorleRel",Namespace="com.cyvilix", IsNullable=false)] 
	public class XmlConfigStatus
	{

		[XmlElement("UpdateStatus")]
		public XmlUpdateStatus updateStatus;

		/// <summary>
		/// Stored in seconds; the default is 180.
		/// </summary>
		[XmlElement("AgentProbeIntervalOnInActivityInSecs")]
		public long activityTimeout;

		[XmlElement("HideOnMinimized")]
		public bool hideOnMinimized;

		[XmlElement("DisablePing")]
		public bool disablePing;

		[XmlElement("Transport")]
		public TransportParams transportParams;

		//The ping hosts
		private PingHostName[] pingHostNames;
		/// <summary>
		/// With no name given, the element is named after the property, PingHostNames.
		/// </summary>
		[XmlArray()]
		public PingHostName[] PingHostNames
		{
			get {return pingHostNames;}
			set{pingHostNames = value;}
		}

		//The ping IP addresses and masks
		private IPAndMask[] ipAndMasks;
		[XmlArray("PingIPAndMasks")]
		public IPAndMask[] IPAndMasks
		{
			get {return ipAndMasks;}
			set{ipAndMasks = value;}
		}
 

		public XmlConfigStatus()
		{
		}

	}


}
