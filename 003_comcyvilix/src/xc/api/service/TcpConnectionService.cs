/*
 * Sends tasks to the XConsole admin over TCP through one shared instance that holds one socket
 * field. Connect resolves AdminHostName and tries each address on AdminListeningPort until one
 * accepts. execute connects, writes the task to a NetworkStream, flushes, then closes the socket.
 * Every caller of GetInstance shares the same socket field.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using System.ServiceProcess;

using com.cyvilix.common;
using com.cyvilix.xc.api.client;
using com.cyvilix.xc.api.exception;


namespace com.cyvilix.xc.api.service
{
				public class TcpConnectionService : BaseConnectionService
				{

								private static TcpConnectionService tcpService=null;
								private Socket tcpClient = null;
								private TcpConnectionService () {
								}

								/// <summary>
								/// Creates the instance on the first call, and later calls return
								/// that same object.
								/// </summary>
								public static TcpConnectionService GetInstance()
								{
												if(tcpService==null)
																tcpService= new TcpConnectionService();

												return tcpService;
								}

								public override TaskReportDataInterface execute (Task task)
								{
												try
												{
																this.Connect();

																// With ownsSocket set to true, the stream owns the
																// socket, and the finally block also closes the
																// socket directly.
																NetworkStream stream = new NetworkStream(tcpClient,true);

																if (stream.CanWrite) 
																{
																	Log.Message("Sending to Admin: " + task.ReportAsString());
																	task.execute(stream);
																}

																stream.Flush();

												}
												finally {
																try	{
																			if ( tcpClient != null )
																					tcpClient.Close () ;
																	}
																catch (Exception ) {
																}
												}
												

												// Nothing is read back from the admin, so this
												// always returns null.
												return null;
								}

								public override void Connect () 
								{
												try
												{
																// For multi-homed servers
																IPHostEntry ipHostInfo = Dns.Resolve(CyvilixConstants.AdminHostName);
																tcpClient = null;
																SocketException refused = null;

																foreach(IPAddress ipAddress in ipHostInfo.AddressList) 
																{
																				IPEndPoint ipe = new IPEndPoint(ipAddress,CyvilixConstants.AdminListeningPort);
																				Socket tcpTempClient = new Socket(ipe.AddressFamily,SocketType.Stream,ProtocolType.Tcp);                            
																				// A refused address is closed and the next one tried.
																				try
																				{
																								tcpTempClient.Connect(ipe);
																				}
																				catch (SocketException se)
																				{
																								tcpTempClient.Close();
																								refused = se;
																								continue;
																				}

																				if(tcpTempClient.Connected)
																				{
																								tcpClient = tcpTempClient;
																								break;
																				}
																}		
																// If no address connected, the last SocketException
																// is thrown. If the host resolved to no addresses,
																// refused is still null and the throw raises
																// NullReferenceException. The catch below wraps
																// either one in CyvilixConnectionException.
																if(tcpClient == null)
																				throw refused;

												}
												catch (Exception e) 
												{       
																tcpClient = null; 
																throw new CyvilixConnectionException("Error connecting to XConsole Service.",e);
												}
								}


								/// <summary>
								/// Errors on close are ignored and the field is cleared, so a
								/// second call does nothing.
								/// </summary>
								public override void Disconnect () 
								{
												try
												{
																if(tcpClient != null)  
																				tcpClient.Close();    
												}
												catch(Exception){}

												tcpClient = null;
								}


								protected override void Dispose(bool disposing)
								{
												if(disposing)
																this.Disconnect();
								}	
				}
}
