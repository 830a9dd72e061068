/*
 * Lists four job states: Queued, Active, Complete and Failure.
 */
namespace com.cyvilix.xc.api.client 
{
				public enum JobStatus 
				{
        					Queued, 
        					Active,
        					Complete,
        					Failure
    				};
}
