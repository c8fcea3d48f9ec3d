using Horizon.XmlRpc.Client;
using Horizon.XmlRpc.Core;

namespace com.evrivo.lib.OdooQuareVan.Dao
{
    /// <summary>
    /// Proxy XML-RPC des services common et object d'Odoo
    /// </summary>
    public interface IOdooXmlRpcServiceProxy : IXmlRpcProxy
    {
        /// <summary>
        /// Return the uid of the user, or null when Odoo refuses the credentials
        /// </summary>
        [XmlRpcMethod("authenticate")]
        int? Authenticate(string db, string login, string apiKey, string userAgentEnv);

        /// <summary>
        /// Runs method on model with positional and keyword arguments. The reply's type depends on
        /// the method, so callers cast it.
        /// </summary>
        [XmlRpcMethod("execute_kw")]
        object ExecuteKw(string db, int uid, string apiKey, string model, string method, object[] args, XmlRpcStruct kwargs);
    }
}
