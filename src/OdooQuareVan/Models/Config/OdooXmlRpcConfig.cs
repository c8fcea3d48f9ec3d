using System.Security.Cryptography.X509Certificates;

namespace com.evrivo.lib.OdooQuareVan.Models.Config;

/// <summary>
/// Connexion à un serveur Odoo
/// </summary>
public class OdooXmlRpcConfig
{
    /// <summary>
    /// e.g. http://host:8069/xmlrpc/2/common
    /// </summary>
    public string OdooXmlRpcCommonUrl { get; set; } = "";

    /// <summary>
    /// e.g. http://host:8069/xmlrpc/2/object
    /// </summary>
    public string OdooXmlRpcObjectUrl { get; set; } = "";

    public string Database { get; set; } = "";

    public string Username { get; set; } = "";

    public string ApiKey { get; set; } = "";

    public string Language { get; set; } = "fr_FR";

    public X509Certificate[] Certificates { get; set; } = [];

    /// <summary>
    /// Timeout of a call, in milliseconds
    /// </summary>
    public int Timeout { get; set; } = 100000;
}
