/*
 * Base for update operations that run inline: Execute only calls the subclass's Do, and
 * IsSynchronousCall always returns true.
 */
namespace Evbetix.ClientAgent
{
    public abstract class SynchronousUpdateOperation : UpdateOperation
    {
        protected abstract void Do();

        public sealed override bool IsSynchronousCall()
        {
            return true;
        }

        public sealed override void Execute()
        {
            Do();
        }
    }
}
