/*
 * Names the kinds of translation item, with Invalid last at value 3.
 */
namespace BELLERIA.Data.Translation.Data
{
    public enum enumItemType
    {
        Menu,
        SCParam,
        ValidationMsg,
        Invalid
    }
}
