// Stand-in for Horizon.XmlRpc.Core (not served by NuGet here): names the remote method of a proxy method.
namespace Horizon.XmlRpc.Core;

[AttributeUsage(AttributeTargets.Method)]
public class XmlRpcMethodAttribute(string method) : Attribute
{
    public string Method { get; } = method;
}
