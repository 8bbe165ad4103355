/*
 * Declares the Property type in Tool.Model, with no members of its own.
 */
namespace Tool.Model
{
    public class Property
    {
    }
}
