/*
 * Base of update operations: an ID, a name, an integer result and a description, plus abstract
 * Execute and IsSynchronousCall for subclasses to define.
 */
namespace Evbetix.ClientAgent
{
    public abstract class UpdateOperation
    {
        public long OperationID { get; set; }

        public string OperationName { get; set; }

        public int Result { get; set; }

        public string Description { get; set; }

        public abstract bool IsSynchronousCall();

        public abstract void Execute();
    }
}
