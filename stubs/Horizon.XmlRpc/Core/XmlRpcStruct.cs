// Stand-in for Horizon.XmlRpc.Core (not served by NuGet here): an XML-RPC <struct>, name → value.
using System.Collections;

namespace Horizon.XmlRpc.Core;

public class XmlRpcStruct : Hashtable
{
}
