/*
 * A contract, with a fixed COM GUID, for creating and querying tasks. It can copy one file, copy
 * in bulk from a CSV, install software, list a directory or delete a file on the given receivers.
 * It can also fetch a task's report by ID and start or stop the service.
 */
using System;
 
using System.Runtime.InteropServices;
 
using com.cyvilix.common;
 
namespace com.cyvilix.xc.api.client
{
    [GuidAttribute("12F98708-6EC8-40de-A098-6E111088775E")]
    public interface TaskServiceInterface
    {
		TaskReportDataInterface GetTaskStatus(string taskId);

		String CreateFileCopyTask (String fileToCopy, String sourceFolder, String destinationFolder, String transportMode, String[] receivers);

		String [] CreateBulkFileCopyTask (String csvFilePath, String sourceFolder, String destinationFolder, String transportMode);

		String InstallSoftwareTask (String installerFilePath, String installType, String installArgs, String transportMode, String[] receivers);

  		String FileListTask (String dirName, String[] receivers);

		String FileDeleteTask (String fileName, String[] receivers);

		void startService ();

		void stopService ();
		
	}
}
