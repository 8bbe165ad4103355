/*
 * Answers a version query synchronously with Result 0 and the fixed text 1.0.
 */
namespace Evbetix.ClientAgent
{
	public class GetAgentVersionOperation : SynchronousUpdateOperation
	{
        protected override void Do()
        {
            Result = 0;
            Description = "1.0";
        }
    }
}
