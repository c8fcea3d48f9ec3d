// Stand-in for Horizon.XmlRpc.Core (not served by NuGet here): the <fault> a server answers.
namespace Horizon.XmlRpc.Core;

public class XmlRpcFaultException(int faultCode, string faultString) : Exception(faultString)
{
    public int FaultCode { get; } = faultCode;

    public string FaultString { get; } = faultString;
}
