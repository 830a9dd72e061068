/*
 * Declares read-only accessors for a task report: the task's identity, transport mode, status,
 * start time and total, success and failure counts, plus each host's status, timing, exception,
 * result and file list, looked up by hostname.
 */
using System.Runtime.InteropServices;

namespace com.cyvilix.common
{
    /// <summary>
    /// The fixed GUID gives the interface a stable identity when it is exposed through COM interop.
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
