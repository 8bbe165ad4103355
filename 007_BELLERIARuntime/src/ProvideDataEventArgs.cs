/*
 * Handler type for events sent by an XMLTreeInstance; the arguments add nothing to
 * CancelEventArgs, so only Cancel is carried.
 */
using System.ComponentModel;

namespace BELLERIA.Runtime
{
    public delegate void ProvideDataEventHandler(XMLTreeInstance sender, ProvideDataEventArgs e);

    public class ProvideDataEventArgs : CancelEventArgs
    {
    }
}
