using System;
using System.Xml.Serialization;

namespace com.cyvilix.admin.common
{
	public delegate void ChangedEventHandler(object sender, EventArgs e);

	/// <summary>
	/// Transport parameters of P2P, PGM and UDP multicast 
	/// </summary>
	public struct TransportParams
	{
		[XmlAttribute("P2pChainListeningPort")]
		public int p2pChainPort;
	
		[XmlAttribute("AdminListeningPort")]
		public int hostListeningPort;

		[XmlAttribute("McastPort")]
		public int mcastPort;
		
		[XmlAttribute("PGMPort")]
		public int pgmPort;

		[XmlAttribute("PGMAddress")]
		public string pgmAddress;

		[XmlAttribute("McastAddress")]
		public string mcastAddress;
	}

	/// <summary>
	/// A structure to store IP List
	/// </summary>
	public struct IPAndMask
	{
		[XmlAttribute("IP")]
		public string ip;

		[XmlAttribute("Mask")]
		public string mask;
	}

	/// <summary>
	/// A structure to store DNS name
	/// </summary>
	public struct PingHostName
	{
		[XmlAttribute("IP")]
		public string ip;
	}

	/// <summary>
	/// Update dialog modes
	/// </summary>
	public enum UpdateStatus
	{		
		/// <summary>
		/// ContinueExecution is pinned to 0, so it is the default value of an UpdateStatus that was
		/// never set.
		/// </summary>
		ContinueExecution = 0,
		ApplyUpdate
	}

	/// <summary>
	/// Status of a pending update
	/// </summary>
	public struct XmlUpdateStatus
	{
		[XmlElement("Originator")]
		public string originator;

		[XmlElement("NextUpdate")]
		public int nextUpdate;

		[XmlElement("Patch")]
		public XmlPatch patch;

		[XmlElement("CurrentBITS")]
		public string bitsJob;

        /// <summary>
        /// Nested struct, serialized as the Patch element with Name and Url attributes.
        /// </summary>
        public struct XmlPatch
		{
			[XmlAttribute("Name")]
			public string patchFilename;

			[XmlAttribute("Url")]
			public string patchUrl;
		}
	}
}
