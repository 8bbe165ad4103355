// Logging goes through log4net; the host configures it (log4net.Config), nothing of the bridge's own is called here.
namespace SAP.BusinessOne.WebBridge.Log
{
}
