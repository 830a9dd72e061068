using System;
using com.cyvilix.common;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Management;

namespace com.cyvilix.agent
{
	/// <summary>
	/// Runs one install job on this host and builds a readable report in Result. processCommand
	/// dispatches on the command type.
	/// </summary>
	public class CommandHelper
	{
        public String Result
        {
            get
            {
                return  _result;
            }
            
        }


		private readonly string _scriptFilePath;
		private readonly string _installerFilePath;
        private string _processArgs;
		private readonly string _commandType;
		private readonly bool _isInstall;

        
		private string _result = "";
		private readonly string _softwareName = "";

        /// <summary>
        /// A null args value is treated as empty by the handlers. When isInstall is false, the msi
        /// handler returns early with error text.
        /// </summary>
        public CommandHelper(string scriptFilePath, string installerFilePath, string softwareName, string command, string args, bool isInstall)
		{
			_scriptFilePath = scriptFilePath;
			_commandType = command;
			_installerFilePath = installerFilePath;
			_isInstall = isInstall;
			
			_softwareName = softwareName;
            _processArgs = args;
		}
        
		public void processCommand()
        {
			// Matching is exact and case-sensitive. Any other value, including null, only sets the
			// "not supported" message.
			switch (_commandType)
			{
				case "msi":
					processWMIInstallCommand();
					break;
				case "exe":
					processExecuteCommandInProcess();
					break;
				default:
					_result = "Command not supported. " + _commandType;
					break;
			}
		}

        /// <summary>
        /// Snapshots hot fixes and installed software before and after the install, then reports
        /// lines that appear only in the later snapshot.
        /// </summary>
        private void processWMIInstallCommand()
        {
            String preQFE;
         
            String postQFE;
            
            String preModifySoftware;
            String postModifySoftware;

            // Any failure in the snapshot or install step goes to the caller. A CyvilixException
            // passes through as is; anything else is wrapped with code INHP1001.
            try
            {
                Log.Message("Running WMI.installSoftwareMsi localy " + _installerFilePath);
                // This check runs before any WMI query, so a non-install request changes nothing
                // on the machine.
                if (!_isInstall)
                {
                    _result = _installerFilePath + " -> Not an installation. CyviLix ErrorCode: CT1001";
                    return;
                    
                }
                //process arguments
                if (_processArgs == null)
                    _processArgs = String.Empty;

                //diff using qfes

                preQFE = WMI.queryQFE(CyvilixConstants.HostName);
                preModifySoftware = WMI.queryInstalledSoftware(CyvilixConstants.HostName);

                // The install must sit between the two pairs of queries, or the snapshots would
                // not bracket the change.
                WMI.installLocalSoftware(_installerFilePath, _processArgs);

                postQFE = WMI.queryQFE(CyvilixConstants.HostName);
                postModifySoftware = WMI.queryInstalledSoftware(CyvilixConstants.HostName);

                // Equal snapshots mean nothing detectable changed. The report says success, asks
                // for a manual check, and skips the diff.
                if (preQFE == postQFE && preModifySoftware == postModifySoftware)
                {
                    _result = _installerFilePath + " -> msi installation success";
                    _result += "\nCan't find differences in softwares installed on the machine before and after install. Please check manually if the software has been installed.";
                    return;
                }
                
            }
            catch (CyvilixException me)
            {
                throw me;
            }
            catch (System.Exception ex)
            {
                throw new CyvilixException("Cyvilix ErrorCode: INHP1001, Can't install software", ex);
            }

            // Errors while diffing are only logged, and Result still ends with the success line.
            try
            {
                
                String diffs = String.Empty;

                // Pass 0 diffs software and pass 1 diffs hot fixes, so software lines come first
                // in the report.
                for (int i = 0; i < 2; i++ )
                {
                    String postProcess = String.Empty;
                    String preProcess = String.Empty;
                    
                    if (i == 0)
                    {

                        postProcess = postModifySoftware;
                        preProcess = preModifySoftware;

                    } 
                    else if (i == 1)
                    {

                        postProcess = postQFE;
                        preProcess = preQFE;
                    }

                    String newDiff = diffUtil(preProcess, postProcess);
                    
                    if (newDiff != null && !newDiff.Equals(String.Empty))
                        diffs += newDiff;
                }
                
                // The snapshots differed but no new line was found. This happens when entries were
                // only removed, or when diffUtil hit its pass limit.
                if (diffs == null || diffs.Equals(String.Empty)) 
                {
                    Log.Message("No differences found but strings were not equal. Cyvilix ErrorCode: CT1301");
                    _result += "\nCan't find differences in softwares installed on the machine before and after install. Please check manually if the software has been installed.";
                }
                else
                {
                    _result += "\nDifferences found in softwares installed on the machine before and after install:\n";
                    _result += "*****"; 
                    _result += diffs;
                    _result += "*****"; 
                } 


            }
            catch (System.Exception ex)
            {
                Log.Error("Exception caught trying to diff software installed. CyviLix ErrorCode: CT1200", ex);
            }

            // Here the success line follows the diff report; in the no-change branch it comes
            // first.
            _result = _result + _installerFilePath + " -> msi installation success";
        }
        
        /// <summary>
        /// Runs the installer through WMI.createProcessRemote against this host's name and diffs
        /// the same way as the msi path. Query errors are not caught here.
        /// </summary>
        private void processExecuteCommand()
        {
            Log.Message("Running WMI.installSoftwareExe locally" + _installerFilePath);
            //process arguments

            if (_processArgs == null)
                _processArgs = String.Empty;


            //diff using qfes
            String preQFE = WMI.queryQFE(CyvilixConstants.HostName);
            String preModifySoftware = WMI.queryInstalledSoftware(CyvilixConstants.HostName);
           


            WMI.createProcessRemote(_installerFilePath, CyvilixConstants.HostName, _processArgs);


            String postQFE = WMI.queryQFE(CyvilixConstants.HostName);
            String postModifySoftware = WMI.queryInstalledSoftware(CyvilixConstants.HostName);


            if (preQFE == postQFE && preModifySoftware == postModifySoftware)
            {
                _result = _installerFilePath + " -> exe installation success";
                _result += "\nCan't find differences in softwares installed on the machine before and after install. Please check manually if the software has been installed.";
            }
            else
            {
                try
                {
                    String diffs = String.Empty;

                    for (int i = 0; i < 2; i++)
                    {
                        String postProcess = String.Empty;
                        String preProcess = String.Empty;

                        if (i == 0)
                        {

                            postProcess = postModifySoftware;
                            preProcess = preModifySoftware;

                        }
                        else if (i == 1)
                        {
                            postProcess = postQFE;
                            preProcess = preQFE;
                        }

                        String newDiff = diffUtil(preProcess, postProcess);

                        if (newDiff != null && !newDiff.Equals(String.Empty))
                            diffs += newDiff;
                    }

                    if (diffs == null || diffs.Equals(String.Empty))
                    {
                        Log.Message("No differences found but strings were not equal. Cyvilix ErrorCode: CT1301");
                        _result += "\nCan't find differences in softwares installed on the machine before and after install. Please check manually if the software has been installed.";
                    }
                    else
                    {
                        _result += "\nDifferences found in softwares installed on the machine before and after install:\n";
                        _result += "******";
                        _result += diffs;
                        _result += "******"; 
                    }

                }
                catch (System.Exception ex)
                {
                    Log.Error("Exception caught trying to diff software installed. CyviLix ErrorCode: CT1200", ex);
                }

                _result = _result + _installerFilePath + " -> exe installation success";
            }


        }

        /// <summary>
        /// Starts the installer as a local process, waits at most 15 minutes, then diffs the
        /// snapshots. A failed snapshot query does not stop the install.
        /// </summary>
        private void processExecuteCommandInProcess()
        {
            Log.Message("Running WMI.installSoftwareExe locally" + _installerFilePath);
            //process arguments

            if (_processArgs == null)
                _processArgs = String.Empty;

            String preQFE = String.Empty;
            String preModifySoftware = String.Empty;
            
            // A failed query leaves its snapshot empty. That later leads to the "can't find
            // differences" report instead of aborting.
            try
            {
                preQFE = WMI.queryQFE(CyvilixConstants.HostName);
                preModifySoftware = WMI.queryInstalledSoftware(CyvilixConstants.HostName);
            }
            catch (System.Exception)
            {
            }

            Process install = new Process();
            install.StartInfo.FileName = _installerFilePath;

            if (_processArgs != null)
                install.StartInfo.Arguments = _processArgs;
            
            // With UseShellExecute true, CreateNoWindow is ignored and the shell opens the file,
            // so the path need not be an executable.
            install.StartInfo.UseShellExecute = true;
            
            install.StartInfo.CreateNoWindow = true;
            install.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;

            install.Start();

            // wait for 15 minutes to exit.
            
            if (false == install.WaitForExit(900000))
            {
               _result = _result + _installerFilePath + " -> exe installation In progress";
               _result += "The installation program didn't complete execution in 15 mins.  The installation is still ongoing.  The status of the installation is unknown. Please use WMI->Query Software functionality of XConsole to confirm that the software was indeed installed. The process ID of the installation program is: " + install.Id;
            }
            else  // in most cases, the installation did finish 
            {
                Log.Message("Process ID: (created by install exe)" + install.Id + " has exited " + install.HasExited);

                String postQFE = String.Empty;
                String postModifySoftware = String.Empty;

                //diff using qfes

                try
                {
                    postQFE = WMI.queryQFE(CyvilixConstants.HostName);
                    postModifySoftware = WMI.queryInstalledSoftware(CyvilixConstants.HostName);
               }
                catch (System.Exception)
                { 
                }


                // An empty snapshot makes comparison meaningless, so this test comes before the
                // equality test. A query that succeeds but returns an empty string also lands
                // here.
                if (preQFE == String.Empty || postQFE == String.Empty || preModifySoftware == String.Empty || postModifySoftware == String.Empty)
                {
                    _result = _result + _installerFilePath + " -> exe installation success";
                    _result += "\nCan't find differences in softwares installed on the machine before and after install. Please check manually if the software has been installed.";
                }
                else if (preQFE == postQFE && preModifySoftware == postModifySoftware)
                {
                    _result = _result + _installerFilePath + " -> exe installation success";

                    _result += "\nCan't find differences in softwares installed on the machine before and after install. Please check manually if the software has been installed.";
                }
                else
                {
                    
                    try
                    {
                        String diffs = String.Empty;

                        for (int i = 0; i < 2; i++ )
                        {
                            String postProcess = String.Empty;
                            String preProcess = String.Empty;
                            
                            if (i == 0)
                            {

                                postProcess = postModifySoftware;
                                preProcess = preModifySoftware;

                            } 
                            else if (i == 1)
                            {

                                postProcess = postQFE;
                                preProcess = preQFE;
                            }

                            String newDiff = diffUtil(preProcess, postProcess);

                            if (newDiff != null && !newDiff.Equals(String.Empty))
                                diffs += newDiff; 

                        }


                        if (diffs == null || diffs.Equals(String.Empty))
                        {
                            Log.Message("No differences found but strings were not equal. Cyvilix ErrorCode: CT1301");
                            _result += "\nCan't find differences in softwares installed on the machine before and after install. Please check manually if the software has been installed.";
                        }
                        else
                        {
                            _result += "\nDifferences found in softwares installed on the machine before and after install:\n";
                            _result += "*****"; 
                            _result += diffs;
                            _result += "*****"; 
                        }

                    }
                    catch (System.Exception ex)
                    {
                        Log.Error("Exception caught trying to diff software installed. CyviLix ErrorCode: CT1200", ex);
                    }

                    _result = _result + _installerFilePath + " -> exe installation success";
                }

            }
        }

        private void processWMIScriptCommand()
        {
            _result = "Command not supported. " + _commandType;
        }

        /// <summary>
        /// Runs the script file with CScript and returns its standard output as Result.
        /// </summary>
        private void processWSHScriptCommand()
        {
            Process wshScriptApp = new Process();

            wshScriptApp.StartInfo.FileName = "CScript.exe";
            
            wshScriptApp.StartInfo.Arguments = _scriptFilePath;
            wshScriptApp.StartInfo.UseShellExecute = false;
            wshScriptApp.StartInfo.CreateNoWindow = true;
            wshScriptApp.StartInfo.RedirectStandardError = true;
            wshScriptApp.StartInfo.RedirectStandardOutput = true;
            wshScriptApp.Start();

            // Output is read to the end before WaitForExit, so a child that fills the stdout pipe
            // cannot block the wait.
            _result = wshScriptApp.StandardOutput.ReadToEnd();
            
            wshScriptApp.WaitForExit();

        }

        //collects the lines of postProcess that do not occur in preProcess.
        private String diffUtil(String preProcess, String postProcess)
        {
            // A line is the text before each '\n'; a final piece without '\n' is never examined. A
            // line counts as new only if it occurs nowhere in preProcess. For example, pre
            // "A\nB\n" and post "A\nB\nC\n" give "C\n".
            int index = 0; 

            int postLength = postProcess.Length;

            int lineEnd = 0;
            
            int pastIndex = 0;
            
            String diff = String.Empty;

            int passes = 0;

            while (index <= postLength && lineEnd > -1)
            {
                // The cap allows 2001 passes. Longer input returns an empty string, not a partial
                // diff, and callers then report that no differences were found.
                if (passes > 2000)
                { 
                    Log.Message("Infinite loop trying to diff softwares. Cyvilix ErrorCode: CT1100");
                    return String.Empty;
                }
                passes++;

                lineEnd = postProcess.IndexOf('\n', index);
                
                if (lineEnd == -1)
                   break;

                index = lineEnd + 1;

                int currentLength =  lineEnd - pastIndex;

                // Zero-length lines and out-of-range positions are skipped so that Substring
                // cannot throw.
                if (pastIndex == lineEnd || pastIndex < 0 || lineEnd < 0 || lineEnd > postProcess.Length - 1 || pastIndex > postProcess.Length - 1 || pastIndex >= lineEnd || currentLength < 0 || currentLength + pastIndex > postLength) 
                    continue; 
                            
                String targetString = postProcess.Substring(pastIndex, currentLength);
                
                pastIndex = index;

                if (targetString == null || targetString.Equals(String.Empty))
                    continue;

                // This is a substring search with current-culture comparison, not a match against
                // whole lines. A line contained inside a longer earlier line is not reported.
                int diffIndex = preProcess.IndexOf(targetString); 

                    if (diffIndex == -1) 
                    {
                        diff += targetString;
                        diff += '\n';
                    }

            }

            return diff;
            
        }
       
	}
}
