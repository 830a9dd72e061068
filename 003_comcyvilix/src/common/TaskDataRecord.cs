/*
 * Describes the XML shape of a task for XmlSerializer: a root Task element holding the task's
 * identity, its sender, a section for each kind of work (admin registration, file copy, command,
 * multicast pre-registration), an overall status and the list of receivers. Every value, counts
 * and ports included, is a string, so code that reads these fields must parse any numbers itself.
 * The nested types are structs, so a missing element leaves its field at the default, with all
 * strings null, and the field itself is never null.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
namespace com.cyvilix.common{
				/// <summary>
				/// On reading, the root must be named Task and be in namespace com.cyvilix, or
				/// XmlSerializer rejects the document.
				/// </summary>
				[XmlRoot("Task", Namespace="com.cyvilix", IsNullable=false)]
				public class TaskDataRecord
				{
								[XmlElement("TaskIdentifier")] public TaskIdentifier taskIdentifier;
								/// <summary>
								/// The sender uses the Receiver shape, so it also has the host, IP,
								/// port and per-host result attributes.
								/// </summary>
								[XmlElement("Sender")] public Receiver sender;
								[XmlElement("RegisterAdmin")] public RegisterAdmin registerAdmin;
								[XmlElement("CopyFile")] public CopyFile copyFile;
								[XmlElement("Command")] public Command command;
								[XmlElement("McastPreRegistration")] public McastPreRegistration mcastPreRegistration;
								[XmlElement("TaskStatus")] public TaskStatus taskStatus;
								/// <summary>
								/// XmlArray has no name, so the member name is used: a Receivers
								/// wrapper with one Receiver element per item. The array stays null
								/// when the wrapper is missing.
								/// </summary>
								[XmlArray]
								[XmlArrayItem("Receiver",typeof(Receiver))]
								public Receiver[] Receivers;

								public struct TaskIdentifier
												{
												[XmlAttribute("ID")]
																public string
																id;
												[XmlAttribute("Name")]
																public string
																name;
												/// <summary>
												/// TransportMode is a free string, and nothing in
												/// this type limits it to the names in the
												/// TransportMode enum.
												/// </summary>
												[XmlAttribute("TransportMode")]
																public string
																transportMode;
												[XmlAttribute("Originator")]
																public string
																originator;
												}

											public struct McastPreRegistration
												{
												[XmlAttribute("RequestId")]
																public string
																requestId;
												/// <summary>
												/// Targets are written inside a wrapper element named
												/// targets, after the field, with one Receiver
												/// element per target.
												/// </summary>
												[XmlArray]
												[XmlArrayItem("Receiver",typeof(Receiver))]
																public Receiver[] targets;								
												}

								public struct Command
												{
												[XmlAttribute("IsInstall")]
																public string
																isInstall;
												[XmlAttribute("Name")]
																public string
																name;
												[XmlAttribute("ListFilesDirName")]
																public string
																listFilesDirName;
												[XmlAttribute("DeleteFileName")]
																public string
																deleteFileName;
												[XmlAttribute("CommandType")]
																public string
																commandType;
												[XmlAttribute("UnInstallSoftwareName")]
																public string
																unInstallSoftwareName;
												/// <summary>
												/// The install path, file name and arguments are
												/// child elements of Command, not attributes like the
												/// values above.
												/// </summary>
												[XmlElement("InstallFilePath")]
																public string
																installFilePath;
												[XmlElement("InstallFileName")]
																public string
																installFileName;
												[XmlElement("Arguments")]
																public string
																arguments;
												}

								/// <summary>
								/// Where the admin listens: host, IP and port, plus multicast, PGM
								/// and P2P chain endpoints, each kept as text.
								/// </summary>
								public struct RegisterAdmin
												{
												[XmlAttribute("TargetHostname")]
																public string
																targetHostname;
												[XmlAttribute("TargetIP")]
																public string
																targetIP;
												[XmlAttribute("TargetPort")]
																public string
																targetPort;
												[XmlAttribute("McastAddress")]
																public string
																mcastAddress;
												[XmlAttribute("McastPort")]
																public string
																mcastPort;
												[XmlAttribute("PGMAddress")]
																public string
																pgmAddress;
												[XmlAttribute("PGMPort")]
																public string
																pgmPort;
												[XmlAttribute("P2pChainPort")]
																public string
																p2pChainPort;
												}

								public struct CopyFile
												{
												[XmlAttribute("FileName")]
																public string
																fileName;
												[XmlAttribute("LocalDir")]
																public string
																localDir;
												[XmlAttribute("RemoteDir")]
																public string
																remoteDir;
												[XmlAttribute("FileSize")]
																public string
																fileSize;
												[XmlAttribute("Progress")]
																public string
																progress;
												}

								/// <summary>
								/// One target host and its outcome: status, execution timestamp,
								/// exception message and trace, result and agent version.
								/// </summary>
								public struct Receiver
												{
												[XmlAttribute("Hostname")]
																public string
																hostname;
												[XmlAttribute("IP")]
																public string
																ip;
												[XmlAttribute("Port")]
																public string
																port;
												[XmlAttribute("Status")]
																public string
																status;
												[XmlAttribute("ExecutionTimeStamp")]
																public string
																executionTimeStamp;
												[XmlAttribute("Exception")]
																public string
																exception;
												[XmlAttribute("ExceptionTrace")]
																public string
																exceptionTrace;
												[XmlAttribute("Result")]
																public string
																result;
												[XmlAttribute("AgentVersion")]
																public string
																agentVersion;
								/// <summary>
								/// The file names sit in a Files wrapper inside the Receiver
								/// element, one File element per name.
								/// </summary>
								[XmlArray]
								[XmlArrayItem("File",typeof(File))]
												public File[]
																Files;
												}

								public struct File
												{
													[XmlAttribute("Name")] public string name;
												}

								/// <summary>
								/// The overall counts are strings here, while
								/// TaskReportDataInterface returns them as ints.
								/// </summary>
								public struct TaskStatus
												{
												[XmlAttribute("Status")]
																public string
																status;
												[XmlAttribute("StartTimeStamp")]
																public string
																startTimeStamp;
												[XmlAttribute("TotalCount")]
																public string
																totalCount;
												[XmlAttribute("SuccessCount")]
																public string
																successCount;
												[XmlAttribute("FailureCount")]
																public string
																failureCount;
								}

				}
}
