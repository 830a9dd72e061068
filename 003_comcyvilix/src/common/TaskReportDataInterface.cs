/*
 * A read-only report for one task: its identity and overall counts, plus per-host details looked
 * up by a hostname that getHostnames lists. The GUID fixes the interface's COM identity.
 */
using System;
 
using System.Runtime.InteropServices;
 
namespace com.cyvilix.common
{
    [GuidAttribute("1CFDA4DC-BF17-4f64-B908-DF183F304949")]
    public interface TaskReportDataInterface
    {
		String getTaskID();
		
		String getTaskName();

		String getTransportMode();
		
		String ReportAsString();

		String getStatus();

		String getStartTimeStamp();

		int getTotalCount();

		int getSuccessCount();

		int getFailureCount();

		String[] getHostnames();

		String getHostStatus(String hostname);

		String getHostExecutionTimeStamp(String hostname);

		String getHostExceptionMessage(String hostname);

		String getHostResult(String hostname);

		String[] getHostFileList(String hostname);
	
	}
}
