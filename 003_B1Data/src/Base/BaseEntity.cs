/*
 * An abstract root for entities that gives each one a virtual, settable string ID.
 */
namespace B1.Data.Base
{
    public abstract class BaseEntity
    {
        public virtual string ID { get; set; }
    }
}
