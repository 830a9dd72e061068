/*
 * Turns a CSV of host-to-file assignments into bulk copy tasks. Each row is a hostname followed by
 * file names relative to sourceFolderPath. Rows for hosts not in the active list are skipped, and
 * missing files are logged as warnings. The table maps each file name to the hosts that want it.
 * Only after the whole CSV is read is one copy task queued per file, carrying that host list.
 */
#region Using directives

using System;
using System.IO;
using System.Collections;

using com.cyvilix.admin.common;
#endregion

namespace com.cyvilix.common 
{
	public class CopyFileParser 
	{
       
		public static void ParseCSV(string path, string sourceFolderPath, string destinationFolderPath, string sendTransportMode)
		{
			Hashtable _fileTable = new Hashtable(100);

			try 
			{
				string _del = ",";
				char[] _cSeparator =_del.ToCharArray(); 
				string[] _csv = null;
				string _csvRow = "";
				if(File.Exists(path))
				{
					using(StreamReader _sr = File.OpenText(path))
					{
						while((_csvRow=_sr.ReadLine())!=null)
						{
							// A plain comma split with no quoting, so a file name that contains a
							// comma becomes two cells.
							_csv = _csvRow.Split( _cSeparator );
							if(_csv != null && _csv.Length > 0)
							{
								bool _isFirst = true;
								bool _skip = false;
								string _hostname = null;
								foreach(string _each in _csv)
								{
									// Blank cells are skipped, but _isFirst is cleared after any
									// cell. A row starting with an empty cell therefore never sets
									// a hostname, and its files are grouped under a null host.
									if(_each != null && _each.Trim().Length > 0)
									{
										if(_isFirst) 
										{
											_hostname = _each;
												
											// if this remote hostname is not active, avoid sending the 
											// copy command to this host at all
											if(!RemoteEndPointHandler.GetInstance().isActive((RemoteEndPoint)_hostname.ToUpper()))
											{
												_skip = true;
												string _message = "WARNING - Error parsing CSV file - Remote host is not active. " + _hostname.ToUpper()
													+ "\r\nCopy command for this host  will be ignored."; 
												common.GUILog.logText(_message);
												common.Log.Warning(_message, null);
												_skip =  true;
											}
										}
										else if(!_skip) 
										{
											string _filePath = sourceFolderPath + System.IO.Path.DirectorySeparatorChar + _each;

											if(!File.Exists(_filePath)) 
											{
												string _message = "WARNING - Error parsing CSV file. File, "
													+ _filePath + ", does not exists. This file will be ignored "
													+ " for this bulk upload process. "; 
												common.GUILog.logText(_message);
												common.Log.Warning(_message, null);
											}
											else if(_fileTable.ContainsKey(_each))
											{
												ArrayList _al = _fileTable[_each] as ArrayList;
												// A host that lists the same file twice appears
												// twice in that file's list.
												_al.Add(_hostname);
											}
											else
											{
												ArrayList _al = new ArrayList();
												_al.Add(_hostname);
												_fileTable.Add(_each, _al);
											}
										}
									}
									_isFirst = false;
								}
							}
						}
					}
				}
				else throw new FileNotFoundException("File, " + path + ", not found. ");
			} 
			catch (Exception e)
			{
				common.Log.Error("Cyvilix ErrorCode ACFP 1001:Exception while parsing file " + path , e);
				throw;
			}
			try 
			{
				if(_fileTable.Count > 0)
				{
					foreach(string _fileName in _fileTable.Keys)
					{
						// The task id is the file name plus the current tick count, so repeated
						// runs over the same file get distinct ids.
						TaskHandler.GetInstance().AddCopyFileTask(_fileName + "_" + DateTime.Now.Ticks, 
							"BulkFileCopy", _fileName, sourceFolderPath, destinationFolderPath, 
							sendTransportMode, (ArrayList)_fileTable[_fileName]);
						common.Log.Message("Add bulk copy task for file -> "	+ _fileName);
					}
				}
			}
			catch(Exception e) 
			{
				common.Log.Error("Cyvilix ErrorCode ACFP1002: Exception during task creation.", e);
				throw;
			}
		}
	}
}
