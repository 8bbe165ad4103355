// Stand-in for the legacy BFP package reader: that format is not part of this runtime, so every
// stream is refused and GetInstance reports the error of the current format.
using System.IO;
using System.Xml;

namespace BELLERIA.Runtime.LegacyBFP
{
    public static class BFPFlowEmulator
    {
        public static XmlReader GetFlowInstance(Stream stream, out Stream flowStream)
        {
            flowStream = null;
            throw new FlowRunTimeException("Legacy BFP packages are not supported by this runtime.");
        }
    }
}
