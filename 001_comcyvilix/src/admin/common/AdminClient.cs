/*
 * Runs the admin's outbound task delivery. One singleton holds static multicast, PGM and P2P-chain
 * sockets, and Initialize starts five background threads. Each thread loops while _open, taking
 * tasks from one TaskHandler queue (TCP, multicast, PGM, ping or chain) and checking the task's
 * SendMode, or its name for pings. A matching task goes to an execute helper that hands a
 * transport stream to task.execute and marks the task "Reply Pend" if it is still incomplete.
 * Receivers that can't connect, don't join, or drop out are reported to TaskManager.reportStatus
 * as "Failure"; Stop clears _open and closes the sockets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.cyvilix.common;
using com.cyvilix.pgm;
using com.cyvilix.reliable;
using com.cyvilix.p2pchain;


namespace com.cyvilix.admin.common{
	/*
	 * AdminClient
	 * Contains threads to run:
	 * 	TCP - unicast
	 * 	multicast - reliable multicast
	 *  PGM - reliable multicast
	 *  and p2pchain - peer to peer chain
	 */

	public class AdminClient 
	{
		/// <summary>
		/// Loop condition for all five runner threads. Each thread reads it only before taking its
		/// next task, so clearing it in Stop doesn't cut short a task that is already running.
		/// </summary>
		private bool _open = true;

		/// <summary>
		/// Created and returned under singletonLock. Stop sets it back to null, so a later
		/// GetInstance builds a new client and opens new multicast and chain sockets.
		/// </summary>
		private static AdminClient _client = null;
			

		/// <summary>
		/// These socket and stream fields are static, so every instance shares them. The multicast
		/// and chain pairs are made once in the constructor, while the PGM pair is replaced for
		/// each PGM task.
		/// </summary>
		public static RMCast _mcastSocket = null;
		private static MCastSocketStream _mcastStream = null;
		public static PGMSender _pgmSocket = null;
		private static PGMSocketStream _pgmStream = null;
		private static P2PChainSocket _p2pChainSocket = null;
		private static P2PChainSocketStream _p2pChainStream = null;

		private static readonly object singletonLock = new object();


		/*
		 * initialize Admin Client
		 * Open up sockets for multicast and the P2P chain.
		 */
		private AdminClient()
		{	
			//Set up multicast (start up new instance of RMCast)
			GUILog.logText("Starting Multicast on IP: "+CyvilixConstants.McastAddress+" Port: "+CyvilixConstants.McastPort);
			// The MTU and ack-master role are set before asyncStart. The socket is then wrapped in
			// the stream that mcastExecute passes to each multicast task.
			_mcastSocket=new RMCast(CyvilixConstants.McastAddress,CyvilixConstants.McastPort);
			_mcastSocket.setMTU(CyvilixConstants.MulticastMTU);
			_mcastSocket.setAckMaster();
			_mcastSocket.asyncStart();
			RMCast.setDebug(2, true);
			RMCast.setDebug(4, true);	
			_mcastStream = new MCastSocketStream(_mcastSocket);

			//Set up PGM
			GUILog.logText("Starting PGM protocol on port: " +CyvilixConstants.PGMPort+ " and IP "+CyvilixConstants.PGMAddress);							

			//Set up P2P HTTP chain
			GUILog.logText("Starting P2pChain protocol on port: " + CyvilixConstants.P2pChainPort);
			// No PGM socket is opened here: pgmExecute builds a fresh one for each task. This
			// chain socket is shared by all chain tasks, and p2pChainExecute closes it in its
			// finally block after each task.
			_p2pChainSocket = new P2PChainSocket(true);
			_p2pChainStream = new P2PChainSocketStream(_p2pChainSocket);
		}


		/*
		 * @return _client
		 * Return instance of this admin
		 * Uses singleton pattern for cross-locking
		 */
		public static AdminClient GetInstance()
		{
			// The lock makes the null check and the creation one step. Without it, two first
			// callers could each build a client and open the sockets twice.
			lock(singletonLock)
			{
				if(_client==null)
				{
					_client=new AdminClient();
				}
				return _client;
			}
		}

		/*
		 * @return _mcastSocket
		 * Return multicast socket
		 */
		public RMCast McastSocket
		{
			get{ return _mcastSocket; }
		}

		/*
		 * Initialize threads for
		 * async unicast task runner
		 * async mcast  task runner
		 * async pgm    task runner
		 * async ping   task runner
		 * async chain  task runner
		 */
		public void Initialize()
		{	
			// If any thread fails to start, the exception goes to the caller, and the threads
			// started before it keep running.
			try
			{
				Thread tcpClient=new Thread(new ThreadStart(Run));	
				// Background threads don't keep the process alive once its foreground threads end.
				tcpClient.IsBackground=true;				
				tcpClient.Name="Cyvilix TCP Task Runner";
				tcpClient.Start();
				
				Thread mcastClient=new Thread(new ThreadStart(mcastRun));	
				mcastClient.IsBackground=true;				
				mcastClient.Name="Cyvilix Multicast Task Runner";
				mcastClient.Start();

				Thread pgmClient=new Thread(new ThreadStart(pgmRun));
				pgmClient.IsBackground=true;				
				pgmClient.Name="PGM Multicast Task Runner";
				pgmClient.Start();

				Thread pingClient=new Thread(new ThreadStart(pingRun));	
				pingClient.IsBackground=true;				
				pingClient.Name="Cyvilix Ping Task Runner";
				pingClient.Start();

				Thread chainClient=new Thread(new ThreadStart(chainRun));	
				chainClient.IsBackground=true;				
				chainClient.Name="Cyvilix Chain Task Runner";
				chainClient.Start();
			}
			catch (Exception)
			{
				throw;
			}
		}


                                                
		/*  
		 * Stops the task runners and closes the sockets.
		 */
        public void Stop()
		{
			Log.Message("Stop Admin Client request.");
			// _open is cleared before the sockets close, so each runner takes no new task after
			// the one it is holding.
			_open=false;
			stopMcast();
			stopP2pChain();
			stopPGM();
			_client=null;
		}

		/*
		 * Closes the multicast socket.
		 */
		public void stopMcast()
		{
			try
			{
				// If finish throws, the fields keep their values and only a warning is logged. On
				// success, nulling them makes pingMcast a no-op.
				_mcastSocket.finish();
				_mcastSocket=null;
				_mcastStream = null;
			}
			catch (Exception ex)
			{
				Log.Warning("Exception while closing mcast socket in  Admin client.",ex);
			}
		}
		/*
		 * Releases the PGM socket.
		 */
		public void stopPGM()
		{
			try
			{
				// This only drops the references. The PGM socket and stream are closed in
				// pgmExecute's finally block.
				_pgmSocket = null;
				_pgmStream = null;
			}
			catch (Exception ex)
			{
				Log.Warning("Exception while closing PGM socket in  Admin client.",ex);
			}
		}
		/*
		 * Closes the P2P chain socket.
		 */
		public void stopP2pChain()
		{
			try
			{
				// If Close throws, the fields stay set and only a warning is logged.
				_p2pChainSocket.Close();				
				_p2pChainSocket=null;
				_p2pChainStream=null;
			}
			catch (Exception ex)
			{
				Log.Warning("Exception while closing Tcp Chain socket in Admin client.",ex);
			}
		}
                
		/*
		 * @params
		 *  hostname - hostname of host
		 *  task - the task requested
		 * @returns
		 *  socket - the socket
		 */
		private TcpClient TcpConnect(string hostname,Task task)
		{            
			// The name is converted to a RemoteEndPoint so Resolved can be checked. An unresolved
			// name throws into the catch below and is handled the same way as a failed connect.
			RemoteEndPoint host = (RemoteEndPoint)hostname;
			TcpClient socket=null;
			try
			{	
				if(!host.Resolved)
				{
					throw new CyvilixException("CyviLix ErrorCode ADCL1258. Hostname " + hostname + " cannot be resolved");
				}
				
				socket=new TcpClient();   
				Log.Message("Conection attempt for TCP task, "+task.TaskName+", on remote agent -  name= "+hostname+", port = " + CyvilixConstants.AgentTCPListenerPort);
				// Connects by name to the agent's fixed TCP listener port.
				socket.Connect(hostname,CyvilixConstants.AgentTCPListenerPort);   
			}
			catch(Exception ex)
			{
				// An exception occured when the admin tries to connect
				// This implies that the connection is broken
				// Put the remote host in the offline list
				// Remove this host from active list
				if(socket!=null)
					socket.Close();
				socket=null;
				// After the failure is handled, null is returned. Both Run and pingRun treat null
				// as "skip this receiver".
				HandleTcpTaskException(hostname, task, ex);
			}
			return socket;
		}
                
		/*
		 * @params
		 *  socket - the opened socket to use
		 *  hostname - the hostname of the remote host
		 *  task - the task object
		 * @returns
		 */
		private bool TcpExecute(TcpClient socket, string hostname, Task task)
		{
			bool status=true;
			
			try
			{	
				// The task talks to the agent over the socket's network stream. The finally block
				// closes the socket on success and on failure. On failure this returns false after
				// HandleTcpTaskException has moved the host offline.
				task.execute(socket.GetStream());
			}
			catch(Exception ex)
			{
				status = false;
				HandleTcpTaskException(hostname, task, ex);
				
			}
			finally
			{				
				try
				{
					if(socket!=null)
						socket.Close();
				}
				catch(Exception)
				{
				}
			}
			return status;
		}
		/// <summary>
		/// Same steps as TcpExecute, except that a failure is not logged, not reported and doesn't
		/// move the host offline. Only false is returned, and pingRun doesn't read that value.
		/// </summary>
		private bool pingExecute(TcpClient socket, string hostname, Task task)
		{
			bool status=true;
			
			try
			{	
				task.execute(socket.GetStream());
			}
			catch(Exception)
			{
				status = false;
			}
			finally
			{				
				try
				{
					if(socket!=null)
						socket.Close();
				}
				catch(Exception)
				{
				}
			}
			return status;
		}
		private void HandleTcpTaskException(string hostname, Task task, Exception ex)
		{
			// A host is moved from the active list to the offline list only when its
			// RemoteEndPoint has an IPAddress. Failures of "TcpPing" and "PreRegister" tasks are
			// only logged, not reported as task failures. Errors thrown by reportStatus itself are
			// swallowed.
			Log.Warning(" Exception caught while executing remote TCP task = " + task.TaskName + ". Taking the remote agent, " + hostname + ", offline. Trying to activate it.", ex);
			RemoteEndPoint remoteEndPoint = (RemoteEndPoint)hostname;
			if(remoteEndPoint.IPAddress != null)
			{
				RemoteEndPointHandler.GetInstance().removeFromActiveList((RemoteEndPoint)hostname);
				RemoteEndPointHandler.GetInstance().addToOfflineList((RemoteEndPoint)hostname);
			}
			try
			{
				if(!task.TaskName.Equals("TcpPing") && !task.TaskName.Equals("PreRegister"))
					TaskManager.reportStatus(task.TaskID, task.TaskName, hostname, "Failure", ex.Message, ex.StackTrace, "");
			}
			catch(Exception)
			{
			}
		}


		/*
		 * @params
		 *  task - the chain task to execute
		 */
		private void p2pChainExecute(Task task)
		{	
			task.TaskStatus = "In Process";

			ArrayList joinList=null;
			string[] receivers = task.GetReceivers();
			ArrayList chainReceiverList=new ArrayList();
			Hashtable hostnameByAddress = new Hashtable();
			Hashtable failedTable=new Hashtable();
			for(int i=0;i<receivers.Length;i++)
			{
				if(((RemoteEndPoint)receivers[i]).IPAddress!=null)
				{
					// The first DNS address is used. hostnameByAddress maps it back to the
					// receiver name for failure records. If two receivers resolve to the same
					// address, Add throws before the try, and the exception reaches chainRun.
					IPAddress address = Dns.GetHostByName(receivers[i]).AddressList[0];
					Log.Message("ADCL 7632: Adding to P2PCHAIN: " + receivers[i]);
                    hostnameByAddress.Add(address, receivers[i]);
					IPEndPoint remoteIPEndPoint=new IPEndPoint(address,CyvilixConstants.P2pChainPort);
					failedTable.Add(remoteIPEndPoint,remoteIPEndPoint);
					chainReceiverList.Add(remoteIPEndPoint);
				}
				else
				{
					failedTable.Add(receivers[i],receivers[i]);
				}
			}
			try
			{
				joinList=_p2pChainSocket.Connect(chainReceiverList);
				for(int i=0;i<joinList.Count;i++)
				{
					// Removal works only when the join list holds IPEndPoints equal to the ones
					// built above, because Hashtable matches keys by equality.
					failedTable.Remove(joinList[i]);
				}
				
				foreach(object offlineAddress in failedTable.Keys)
				{
					TaskRecord chainRecord=new TaskRecord();
					chainRecord.TaskID=task.TaskID;
					chainRecord.TaskName=task.TaskName;
					if(offlineAddress is IPEndPoint)
					{		
                        chainRecord.SenderHostname = (string)hostnameByAddress[((IPEndPoint)offlineAddress).Address];
						chainRecord.ExceptionMessage="Cyvilix ErrorCode: ADCL1280.Receiver could't join P2PStreaming session: "+((IPEndPoint)offlineAddress).ToString();
					}
					else
					{
						chainRecord.SenderHostname = (string)offlineAddress;
						chainRecord.ExceptionMessage="Cyvilix ErrorCode: ADCL1280.Receiver could't join P2PStreaming session: "+(string)offlineAddress;
					}
					chainRecord.SenderTaskStatus="Failure";
					TaskManager.reportStatus(chainRecord);
				}
				// The task runs only if at least one member joined. The task is registered as
				// callback state so handleChainCB can attribute a mid-session drop to it.
				if(joinList!=null && joinList.Count>0)
				{
					_p2pChainSocket.RegisterOfflineCB(new com.cyvilix.p2pchain.AsyncOfflineMemberCB(this.handleChainCB),task);
					task.execute(_p2pChainStream);
				}
			}
			catch(Exception ex)
			{
				Log.Error("Cyvilix ErrorCode: ADCL1201",ex);
				// This rethrow sends the failure to chainRun, which logs it and calls
				// task.execError. The finally block still closes the chain socket first.
				throw ex;
			}
			finally
			{
				_p2pChainSocket.Close();
			}
			// Reached only when nothing threw.
			if (!task.IsComplete()) 
				task.TaskStatus =  "Reply Pend";

		}
                
		private void mcastExecute(Task task)
		{
			task.TaskStatus="In Process";			
			String[] joinList=null;
			string[] receivers = task.GetReceivers();
            // failedTable is keyed by strings. Unresolved receivers use their original name, and
            // resolved ones use RemoteEndPoint.Hostname. A receiver listed twice makes Add throw,
            // and mcastRun turns that into execError.
            Hashtable failedTable = new Hashtable();
			string[] receiverNames=new string[receivers.Length];
			for(int i=0;i<receivers.Length;i++)
			{
				receiverNames[i]=receivers[i];
			}
			int counter = 0;
			// The first pass counts resolved receivers so the accept array can be sized; the
			// second pass fills it. Example: ["a","b","c"] with c unresolved gives counter 2, an
			// array holding the Hostnames of a and b, and failedTable {c, a, b}. If sessionRestart
			// returns only a's name, both b and c are reported.
			for(int i=0;i<receiverNames.Length;i++)
			{
				if(((RemoteEndPoint)receiverNames[i]).IPAddress!=null)
					counter++;
                else
                    failedTable.Add(receiverNames[i], receiverNames[i]);
			}
			String[] mcastAcceptReceivers=new String[counter];
			counter=0;
			for(int i=0;i<receiverNames.Length;i++)
			{
				if(((RemoteEndPoint)receiverNames[i]).IPAddress!=null)
				{
					mcastAcceptReceivers[counter]=((RemoteEndPoint)receiverNames[i]).Hostname;
                    failedTable.Add(mcastAcceptReceivers[counter], mcastAcceptReceivers[counter]);
					Log.Message("ADCL adding "+mcastAcceptReceivers[counter]+" to receiver list");
					counter++;
				}
			}
			// The join list must hold the same hostname strings placed in failedTable, or joined
			// members would still be reported as failures.
			joinList=_mcastSocket.sessionRestart(mcastAcceptReceivers);
			if(joinList!=null && joinList.Length>0)
			{
				for(int i=0;i<joinList.Length;i++)
				{
                    failedTable.Remove(joinList[i]);
				}
			}
            foreach (object offlineMember in failedTable.Keys)
			{
				TaskRecord mcastRecord=new TaskRecord();
				mcastRecord.TaskID=task.TaskID;
				mcastRecord.TaskName=task.TaskName;
				string offlineHost=(string)offlineMember;
				Log.Message("ADCL "+offlineHost+" didn't reply to mcast prereg");
				mcastRecord.SenderHostname = offlineHost;
				mcastRecord.ExceptionMessage="Cyvilix ErrorCode: ADCL1232.Receiver could't join multicast session: "+(string)offlineMember;
				mcastRecord.SenderTaskStatus="Failure";
				TaskManager.reportStatus(mcastRecord);
			}
			if(joinList!=null && joinList.Length>0)
			{
				// Sending happens only when someone joined. The task is passed as callback state
				// for handleMcastCB, and waitUntilSent is called before the task status is
				// checked.
				_mcastSocket.RegisterOfflineCB(new com.cyvilix.reliable.AsyncOfflineMemberCB(this.handleMcastCB),task);
				Log.Message("CPCHKP3: Executing task functino enter" + task.TaskID);
				task.execute(_mcastStream);
				Log.Message("CPCHKP4: Executing task function return " + task.TaskID);
				_mcastSocket.waitUntilSent();
				Log.Message("CPCHKP5: Mcast waitUnitSent done " + task.TaskID);
			}
			if (!task.IsComplete()) 
				task.TaskStatus =  "Reply Pend";
		}
		private void pgmExecute(Task task)
		{
			try
			{
				// A new sender and stream are built for every PGM task, and both are closed in the
				// finally block, so no PGM state carries from one task to the next.
				_pgmSocket = new PGMSender(CyvilixConstants.PGMAddress,CyvilixConstants.PGMPort);
				_pgmStream = new PGMSocketStream(_pgmSocket);
				task.TaskStatus="In Process";			
                Log.Message("CPCHKP3a: Executing task functino enter" + task.TaskID);
				task.execute(_pgmStream);
                Log.Message("CPCHKP4a: Executing task function return " + task.TaskID);
				if (!task.IsComplete()) 
					task.TaskStatus =  "Reply Pend";
			
			}
			catch(Exception ex)
			{
				// The rethrow sends the error to pgmRun, which calls task.execError after the
				// finally block has closed the socket.
				throw ex;
			}
			finally
			{
				if(_pgmStream!=null)
					_pgmStream.Close();

				if (_pgmSocket != null)
					_pgmSocket.Close();
			}
		}

		//******************THREADS**********************************************

		/*
		 * Start up the sync client - look to see if a tcp task is available
		 * in the task handler queue - if it is, execute it - else, remove from
		 * queue
		 * @params
		 *  no params
		 */
		private void Run()
		{
			Task task = null;
			while(_open)
			{	
				// Gets the next task from the TCP queue, or null. A null ends this pass and the
				// loop checks _open again.
				task=TaskHandler.GetInstance().RemoveNextTcpTask();
				if(task!=null)
				{
					try
					{	
						Log.Message("Executing task. Task name= "+task.TaskName+", Task ID= " +task.TaskID+ ", tansport mode = "+task.SendMode);
						if(task.SendMode.Equals("tcp"))
						{								
							task.TaskStatus="In Process";						
							string[] receivers=null;
							
							// If the task names no receivers, every host on the active list gets
							// the task. Each receiver gets its own connection, opened and closed
							// in turn.
							if(task.GetReceivers()!=null)
								receivers=task.GetReceivers();
							else
							{
								ArrayList machinesList = RemoteEndPointHandler.GetInstance().getActiveListCollection();
								if(machinesList!=null)
								{
									receivers=new string[machinesList.Count];
									for(int i=0;i<machinesList.Count;i++)
									{
										receivers[i]=((RemoteEndPoint)machinesList[i]).Hostname;
									}
								}
							}
							if(receivers!=null)
							{
								bool status=false;
								for(int i=0;i<receivers.Length;i++)
								{
									TcpClient tcpClientSocket=TcpConnect(receivers[i],task);
									if(tcpClientSocket!=null)
									{
										status=TcpExecute(tcpClientSocket,receivers[i],task);
										if(status && task.SendMode.Equals("P2PChain"))
										{
											//Onlu first reply is needed for a chain task
											break;
										}
									}
								}
							}
						}
						else
						{
							// Any send mode other than "tcp" ends up in the catch below, which
							// calls task.execError.
							throw new CyvilixException("Cyvilix ErrorCode 1761: Task  " + task.TaskID + " ignored. Transport mode not supported");
						}
					}
					catch(Exception e)
					{
						Log.Error("Cyvilix ErrorCode: 1762. Exception executing task. Task ID = " + task.TaskID + " and task name = " + task.TaskName, e);
						task.execError(e);
					}
				}
			}
		}

		/*
		 * Async client for the multicast tasks.
		 * Read a task out of the queue and try to execute it.
		 */
		private void mcastRun()
		{
			Task task=null;
			while(_open)
			{
				Log.Message("ADCL Waiting for an mcast or chain task");
				task=TaskHandler.GetInstance().RemoveNextMcastTask();
				Log.Message("ADCL Mcast task found");
				if(task!=null)
				{
					try
					{	
						Log.Message("CPCHKP2: Task picked up by mcast thread " + task.TaskID);
                    
						Log.Message("ADCL Executing mcast task. Task name= "+task.TaskName+", Task ID= " +task.TaskID+ ", tansport mode = "+task.SendMode);
						
						if(task.SendMode.Equals("multicast"))
						{
							//Actual call of mcast happens here.
							mcastExecute(task);
							// After each multicast task, this thread waits 10 seconds (10000 ms)
							// before taking the next one.
							System.Threading.Thread.Sleep(10000);
						}

						else
						{
							throw new CyvilixException("Cyvilix ErrorCode ADCL8231: Can't execute task");
						}
					}
					catch(Exception e)
					{
						Log.Error("Cyvilix ErrorCode ADCL8232: Exception executing task. Task ID = "+task.TaskID+ " and task name = "+task.TaskName,e);
						task.execError(e);
					}
				}
			} //while(_open)
		}

		/*
		 * Async client for the pgm tasks.
		 * Read a task out of the queue and try to execute it.
		 */
		private void pgmRun()
		{
			Task task=null;
			while(_open)
			{
				Log.Message("ADCL Waiting for PGM task");
				task=TaskHandler.GetInstance().RemoveNextPGMTask();
				Log.Message("ADCL PGM task found");
				if(task!=null)
				{
					try
					{	
						Log.Message("CPCHKP2: Task picked up by PGM thread " + task.TaskID);
                    
						Log.Message("ADCL Executing PGM task. Task name= "+task.TaskName+", Task ID= " +task.TaskID+ ", tansport mode = " + task.SendMode);
						
						// Only "PGM" tasks run here; anything else becomes an execError.
						if(task.SendMode.Equals("PGM"))
						{
							pgmExecute(task);
						}

						else
						{
							throw new CyvilixException("Cyvilix ErrorCode ADCL8431: Can't execute task");
						}
					}
					catch(Exception e)
					{
						Log.Error("Cyvilix ErrorCode 8432. Exception executing task. Task ID = "+task.TaskID+ " and task name = "+task.TaskName,e);
						task.execError(e);
					}
				}
			}
		}

		/*
		 * Async client for the p2p chain tasks.
		 * Read a task out of the queue and try to execute it.
		 */
		private void chainRun()
		{
			Task task=null;
			while(_open)
			{
				Log.Message("ADCL Waiting for a chain task");
				task=TaskHandler.GetInstance().RemoveNextChainTask();				
				Log.Message("ADCL P2PChain task found");
				if(task!=null)
				{
					try
					{						
						Log.Message("Executing Chain task. Task name= "+task.TaskName+", Task ID= " +task.TaskID+ ", tansport mode = "+task.SendMode);
						
						// Only "P2PChain" tasks run; p2pChainExecute's rethrown failures also end
						// up in this catch.
						if(task.SendMode.Equals("P2PChain"))
						{
							p2pChainExecute(task);
						}
						else
						{
							throw new CyvilixException("Cyvilix ErrorCode ADCL8232: Can't execute task");
						}
					}
					catch(Exception e)
					{
						Log.Error("Cyvilix ErrorCode ADCL8233: Exception executing task. Task ID = "+task.TaskID+ " and task name = "+task.TaskName,e);
						task.execError(e);
					}
				}
			}
		}
                
		/*
		 * Client for ping tasks
		 * Take the next ping task from the task handler queue and
		 * send it over TCP to each of its receivers
		 * @params
		 *  no params
		 */
		private void pingRun()
		{
			Task task=null;
			while(_open)
			{	
				task=TaskHandler.GetInstance().RemoveNextPingTask();
				if(task!=null)
				{
					try
					{	
						Log.Message("Executing task. Task name= "+task.TaskName+", Task ID= " +task.TaskID+ ", tansport mode = "+task.SendMode);
						// This runner checks TaskName rather than SendMode, and receivers are
						// chosen as in Run.
						if(task.TaskName.Equals("TcpPing"))
						{								
							string[] receivers=null;
															
							if(task.GetReceivers()!=null)
								receivers=task.GetReceivers();
							else
							{
								ArrayList machinesList = RemoteEndPointHandler.GetInstance().getActiveListCollection();
								if(machinesList!=null)
								{
									receivers=new string[machinesList.Count];
									for(int i=0;i<machinesList.Count;i++)
									{
										receivers[i]=((RemoteEndPoint)machinesList[i]).Hostname;
									}
								}
							}
							if(receivers!=null)
							{
								bool status=false;
								for(int i=0;i<receivers.Length;i++)
								{
									TcpClient tcpClientSocket=TcpConnect(receivers[i],task);
									if(tcpClientSocket!=null)
									{
										status=pingExecute(tcpClientSocket,receivers[i],task);
									}
								}
							}
						}
						else
						{
							throw new CyvilixException("Cyvilix ErrorCode 1221: Task  " + task.TaskID + " ignored. Transport mode not supported");							
						}
					}
					catch(Exception e)
					{						
						Log.Error("Cyvilix ErrorCode 1222. Exception executing task. Task ID = " + task.TaskID + " and task name = " + task.TaskName, e);
						// Unlike the other runners, a failure here is written into the task's
						// status and exception fields instead of calling execError.
						task.SenderTaskStatus="Failure";
						task.ExceptionMessage=e.Message;
						task.ExceptionTrace=e.StackTrace;

					}
				}
			}
		}


		/*
		 * @params
		 *  ar - IAsyncOfflineMemberResult holding the member that went offline
		 */
		private void handleMcastCB (com.cyvilix.reliable.IAsyncOfflineMemberResult ar)
		{
			// Only the first entry of OfflineList is used. Reverse DNS is tried, and if it throws,
			// the hostname stays as the address text.
			IPAddress offlineAddress=(IPAddress)ar.OfflineList[0];
			Log.Message(System.DateTime.Now.ToShortDateString()+" "+System.DateTime.Now.ToLongTimeString()+":This member went offline at : "+ offlineAddress.ToString());
			string hostname=offlineAddress.ToString();
			try
			{
				hostname= Dns.GetHostByAddress(hostname).HostName;
			}
			catch(Exception)
			{
			}
			// State is the object given to RegisterOfflineCB in mcastExecute. Any other type is
			// logged and no failure is reported.
			if(!(ar.State is Task))
			{
				Log.Error("Cyvilix ErrorCode: ADCL 1432: State in delegate is not a task",null);
				return;
			}
			Task task = (Task)ar.State;
			TaskRecord mcastRecord=new TaskRecord();
			mcastRecord.TaskID=task.TaskID;
			mcastRecord.TaskName=task.TaskName;
			mcastRecord.SenderHostname = hostname;
			mcastRecord.SenderIP = offlineAddress.ToString();
			mcastRecord.ExceptionMessage="Cyvilix ErrorCode: ADCL1433. Receiver went offline during multicast session: "+hostname;
			mcastRecord.SenderTaskStatus="Failure";
			TaskManager.reportStatus(mcastRecord);
		}
		/*
		 * @params
		 *  ar - IAsyncOfflineMemberResult holding the member that went offline
		 */
		private void handleChainCB (com.cyvilix.p2pchain.IAsyncOfflineMemberResult ar)
		{
			// Only the first offline endpoint is used. Its address is resolved to a name where
			// possible, otherwise the address text is kept.
			IPEndPoint remoteIPEndPoint=(IPEndPoint)ar.OfflineList[0];
			Log.Message(System.DateTime.Now.ToShortDateString()+" "+System.DateTime.Now.ToLongTimeString()+":This member went offline at : "+ remoteIPEndPoint.ToString());
			string hostname=remoteIPEndPoint.Address.ToString();
			try
			{
				hostname= Dns.GetHostByAddress(hostname).HostName;
			}
			catch(Exception)
			{
			}
			if(!(ar.State is Task))
			{
				Log.Error("Cyvilix ErrorCode: ADCL 1462: State in delegate is not a task",null);
				return;
			}
			Task task = (Task)ar.State;
			TaskRecord chainRecord=new TaskRecord();
			chainRecord.TaskID=task.TaskID;
			chainRecord.TaskName=task.TaskName;
			chainRecord.SenderHostname = hostname;
			chainRecord.SenderTaskStatus="Failure";
			chainRecord.ExceptionMessage="Cyvilix ErrorCode: ADCL1463. Receiver went offline during p2pchain session: "+hostname;
			TaskManager.reportStatus(chainRecord);
		}
		/*
		 * Sends a ping over the multicast socket if it is open.
		 */
		public void pingMcast()
		{
			// stopMcast sets the socket to null, so after Stop this sends nothing.
			if(_mcastSocket!=null)
				_mcastSocket.sendPing();
		}
	}
}
