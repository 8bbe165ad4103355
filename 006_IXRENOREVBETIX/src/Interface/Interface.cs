// The plugin contracts stand in the namespace IXRENOR.EVBETIX (EVBETIX-References.cs); this
// namespace, imported by evbetixMain.cs, holds no types of its own.
namespace IXRENOR.EVBETIX.Interface
{
}
