/*
 * Mode enumeration with a single value, Default, which is also its zero value.
 */
namespace Tool.Model
{
    public enum Mode
    {
        Default
    }
}
