/*
 * Getter-only view of a task report: task identity, status, start time and counts, plus per-host
 * details looked up by names from getHostnames.
 */
using System.Runtime.InteropServices;

namespace com.cyvilix.common
{
	/// <summary>
	/// The fixed GUID gives the interface a stable COM identity.
	/// </summary>
	[GuidAttribute("1CFDA4DC-BF17-4f64-B908-DF183F304949")]
	public interface TaskReportDataInterface
	{
		string getTaskID();
		string getTaskName();
		string getTransportMode();
		string ReportAsString();
		string getStatus();
		string getStartTimeStamp();
		int getTotalCount();
		int getSuccessCount();
		int getFailureCount();
		string[] getHostnames();
	    string getHostStatus(string hostname);
		string getHostExecutionTimeStamp(string hostname);
		string getHostExceptionMessage(string hostname);
		string getHostResult(string hostname);
		string[] getHostFileList(string hostname);
	}
}
