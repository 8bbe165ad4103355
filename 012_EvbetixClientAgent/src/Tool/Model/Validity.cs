/*
 * Declares the Validity type in Tool.Model, with no members of its own.
 */
namespace Tool.Model
{
    public class Validity
    {
    }
}
