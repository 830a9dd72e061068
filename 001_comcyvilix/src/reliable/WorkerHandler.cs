/*
 * Callback contract for worker events, each delivering one untyped data object.
 */
namespace com.cyvilix.reliable
{
	public interface WorkerHandler
	{
		void handleWorkerEvent(object data);
	}
}
