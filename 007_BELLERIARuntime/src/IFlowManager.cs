/*
 * COM interface that builds a FlowInstance either from format content bytes, optionally base64, or
 * from a file path.
 */
using System;
using System.Runtime.InteropServices;

namespace BELLERIA.Runtime
{
    [ComVisible(true)]
    [Guid("21DC510B-0044-441f-9DA3-2BF0D0CDBB64")]
    public interface IFlowManager
    {

        FlowInstance GetInstance(Byte[] szFormatContent, bool isBase64);
        FlowInstance GetInstance(string filePath);
    }
}
