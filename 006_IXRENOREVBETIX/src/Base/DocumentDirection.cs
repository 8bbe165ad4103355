/*
 * Tags a document as sales, purchase or any other kind.
 */
namespace IXRENOR.EVBETIX.Base
{
    public enum DocumentDirection
    {
        Sales,
        Purchase,
        Other
    }
}
