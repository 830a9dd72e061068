/*
 * Reads one task from a stream as a TaskRecord, logs it, and stores it in TaskManager's shared
 * table under its task ID, where later status queries find it. Construct the parser with the
 * stream and then call Start. Start(Socket) stores the socket first and then does the same.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Threading;
using System.Net.Sockets;



using com.cyvilix.common;
using com.cyvilix.xc.api.client;
using com.cyvilix.xc.api.service;

namespace com.cyvilix.common
{
				public class XMLStreamParser
				{
								private Stream _stream;
								private Socket _client;
								private TaskRecord _adminRecord;
								private TaskRecord _serviceClientRecord;
								private ArrayList serviceClientList = new ArrayList();
								private bool nowait = true;

								public XMLStreamParser (Stream sourceStream, TaskRecord serviceClientRecord)
								{
										_stream = sourceStream;
                    					_serviceClientRecord = serviceClientRecord;
                    					nowait = true;
				}
	
				public void Start(Socket client)
				{
										_client = client;
										Start ();
				}

			
				public void Start()
				{
										try
										{
												// The constructor sets nowait to true, so parsing
												// runs on the calling thread and its exceptions
												// reach the catch below.
												if (nowait)
												{
													handleStream("nowait");
												}
												else
												{
													System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(handleStream),"Parse incoming request");
												}
										}
										catch (Exception ex)
										{
												// A record that could not be read, or has no ID, is
												// logged and the error rethrown to the caller.
												if(_adminRecord == null || _adminRecord.TaskID == string.Empty)
												{
														Log.Error ("Cyvilix ErrorCode SCXP 1301: Empty task from admin.", ex);
														throw;
												}

										}
								}

								private void handleStream(object stateInfo)
								{
												// The record is read from the stream here, so a
												// failed read throws before anything is logged or
												// stored. Adding it replaces any stored record with
												// the same ID.
												_adminRecord = new TaskRecord (_stream);

												Log.Message ("Received from admin: " + _adminRecord.ReportAsString ());

												if (_adminRecord == null) 
												{ 
																Log.Message ("Cyvilix ErrorCode SCXP 1101: Admin sent an empty task");
																return;
												} else
																com.cyvilix.xc.api.service.TaskManager.addStatus (_adminRecord);

								} // end handleStream

			} // end XMLStreamParser
}
