// Stand-in for Horizon.XmlRpc.Client (not served by NuGet here): the settings of a proxy.
using System.Security.Cryptography.X509Certificates;

namespace Horizon.XmlRpc.Client;

public interface IXmlRpcProxy
{
    string Url { get; set; }

    /// <summary>Timeout of a call, in milliseconds</summary>
    int Timeout { get; set; }

    X509CertificateCollection ClientCertificates { get; }
}
