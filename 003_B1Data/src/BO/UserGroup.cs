/*
 * An entity with no members beyond its inherited ID.
 */
using B1.Data.Base;

namespace B1.Data.BO
{
    public class UserGroup:BaseEntity
    {
    }
}
