using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Xml.Serialization;
using com.cyvilix.common;

namespace com.cyvilix.agent
{
    /// <summary>
    /// Provides an XmlSerializer class for creating xml files. 
    /// This is used to backup the current status of the agent.
    /// </summary>
    [XmlRootAttribute("UpdateStatus", Namespace = "com.cyvilix.agent", IsNullable = false)]
    public class XmlConfigStatus
    {
        /// <summary>
        /// The hash key representing the originators identity
        /// </summary>
        [XmlElementAttribute("Originator")]
        public string originator;

        /// <summary>
        /// Patch information
        /// </summary>
        [XmlElementAttribute("Patch")]
        public XmlPatch patch;
        /// <summary>
        /// All LastKnownAdminInfo
        /// </summary>
        [XmlElementAttribute("LastKnownAdminInfo")]
        public XmlLastKnownAdminInfo lastKnownAdminInfo;

        /// <summary>
        /// The interval used to probe 
        /// </summary>
        [XmlElementAttribute("AdminProbeIntervalOnInActivityInSecs")]
        public long activityTimeout;


        /// <summary>
        /// Being a struct, lastKnownAdminInfo always exists. A fresh default has a null IP and port
        /// 0, which TCPClient.SetAdminInfo ignores. Element and attribute names here form the file
        /// format: renaming one makes existing files fail to load, and a failed load replaces the
        /// file with defaults.
        /// </summary>
        public struct XmlLastKnownAdminInfo
        {
            /// <summary>
            /// Was guid once, but now ip address
            /// </summary>
            [XmlAttributeAttribute("IP")]
            public string xmlIP;

            [XmlAttributeAttribute("Port")]
            public int xmlPort;
        }

        /// <summary>
        /// General version information
        /// </summary>
        public struct XmlPatch
        {
            /// <summary>
            /// The location of the patch file relative to the current executable
            /// </summary>
            [XmlAttributeAttribute("Name")]
            public string patchFilename;
        }
    };

    /// <summary>
    /// All state is static and loaded once by the static constructor. If CreateDefaultXml throws
    /// there, every later use of this class throws TypeInitializationException.
    /// </summary>
    class XmlAgentConfig
    {
        // Serializer
        private static XmlSerializer ser = new XmlSerializer(typeof(XmlConfigStatus));

        // Xml object that has been deserialized
        static XmlConfigStatus xml = null;

        // Filename of the Status xml on disk
        static string xmlFileName = null;

        /// <summary>
        /// Getters assume xml was loaded or created. A file that lacks an element leaves that field
        /// at its default.
        /// </summary>
        public static string Originator
        {
            get { return xml.originator; }
        }

        public static string PatchFilename
        {
            get { return xml.patch.patchFilename; }
        }

        public static string Filename
        {
            get { return xmlFileName; }
        }

        public static long ActivityTimeout
        {
            get { return xml.activityTimeout; }
        }

        public static string LastKnownAdminIP
        {

            get { return xml.lastKnownAdminInfo.xmlIP; }
            // Every set rewrites the whole file, so setting the IP and then the port writes it
            // twice.
            set { xml.lastKnownAdminInfo.xmlIP = value; FlushXml(); }
        }

        public static int LastKnownAdminPort
        {

            get { return xml.lastKnownAdminInfo.xmlPort; }
            set { xml.lastKnownAdminInfo.xmlPort = value; FlushXml(); }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        private XmlAgentConfig()
        {

        }

        /// <summary>
        /// Uses the config folder under home when it exists or can be created. Otherwise it uses
        /// the home directory itself.
        /// </summary>
        static XmlAgentConfig()
        {
            // Set the path of the Xml Status file
            string dir = string.Concat(CyvilixConstants.CyvilixHome, Path.DirectorySeparatorChar, "config");

            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception ex)
                {
                    // Couldn't create config directory, store at root
                    dir = CyvilixConstants.CyvilixHome;
                    Log.Warning("Could create directory for storing configfile. Directory path = " + dir + ". Using cyviLix home directory = " + CyvilixConstants.CyvilixHome, ex);
                }
            }


            xmlFileName = string.Concat(dir, Path.DirectorySeparatorChar, "draveNexConfig.xml");



            // Check the file exists, if not create it, otherwise open it
            if (File.Exists(xmlFileName))
            {
                // Any load failure, including malformed XML, replaces the file with defaults. The
                // saved admin IP and port are then lost.
                try
                {
                    OpenXml();
                }
                catch (FileNotFoundException)
                {
                    // Tried to open an xml file that doesn't exist
                    CreateStatusStream();
                }
                catch (Exception)
                {
                    // A unknown problem accored opening the file, recreate it
                    CreateStatusStream();
                }
            }
            else
            {
                // create a status xml file and initialize it;
                CreateStatusStream();
            }
        }

        /// <summary>
        /// Attempts to deserialize an XmlConfigStatus object from the draveNexConfig.xml file
        /// </summary>
        private static void OpenXml()
        {
            using (TextReader reader = new StreamReader(xmlFileName))
            {
                // Deserialize into an xmlStatus object
                xml = (XmlConfigStatus)ser.Deserialize(reader);
            }

        }

        /// <summary>
        /// Create a default XmlConfigStatus object
        /// </summary>
        private static void CreateDefaultXml()
        {
            // patch is a struct field, so its member can be set without creating it first.
            xml = new XmlConfigStatus();

            xml.patch.patchFilename = "draveNexUpdate";

            // Sign the dll and get the assemblies public key as the orignator
            Assembly thisProcess = Assembly.GetEntryAssembly();
            Byte[] publicKeyToken = thisProcess.GetName().GetPublicKeyToken();
            // BitConverter gives hyphenated hex, e.g. bytes 0x1A, 0x2B become "1A-2B" and then
            // "1A2B". An assembly without a strong name has an empty token and so yields an empty
            // string.
            string publicKeyHash = BitConverter.ToString(publicKeyToken).Replace("-", string.Empty);
            if (publicKeyHash == string.Empty)
                throw new SecurityException("Exe assembly must be strong named to produce a default UpdateStaus.xml file.");

            xml.originator = publicKeyHash;

            // In seconds, per the element name: 180 is three minutes.
            xml.activityTimeout = 180L;

        }

        /// <summary>
        /// Creates an Xml agent config object
        /// </summary>
        private static void CreateStatusStream()
        {
            CreateDefaultXml();
            // Writes the defaults at once so the next start loads them instead of creating them
            // again.
            FlushXml();
        }

        /// <summary>
        /// saves the xml object to the draveNexConfig.xml on disk
        /// </summary>
        private static void FlushXml()
        {
            // StreamWriter replaces the whole file. Write errors are only logged, so in-memory
            // values can differ from what is on disk.
            try
            {
                using (TextWriter writer = new StreamWriter(xmlFileName))
                {
                    ser.Serialize(writer, xml);
                }

            }
            catch (Exception ex)
            {
                Log.Error("Cyvilix ErrorCode: XLAC1001: XmlAgentConfig.FlushXML: ", ex);
            }
        }
    }
}
