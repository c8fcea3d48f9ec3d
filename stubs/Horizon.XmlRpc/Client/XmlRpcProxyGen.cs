// Stand-in for Horizon.XmlRpc.Client (not served by NuGet here): a proxy that sends each call of an
// [XmlRpcMethod] interface method as an XML-RPC methodCall over HTTP POST and reads the methodResponse.
using Horizon.XmlRpc.Core;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace Horizon.XmlRpc.Client;

/// <summary>
/// Builds the proxy with DispatchProxy. Getters and setters of IXmlRpcProxy read and write the
/// proxy's own Url, Timeout and ClientCertificates. Any other call becomes a methodCall posted
/// through a new HttpClient that blocks until the answer arrives. A fault raises
/// XmlRpcFaultException; otherwise the raw value is returned as an int, bool, string, double, date,
/// object array, XmlRpcStruct or null, with false turned into null when the return type is
/// nullable.
/// </summary>
public static class XmlRpcProxyGen
{
    public static T Create<T>() where T : class
    {
        return DispatchProxy.Create<T, XmlRpcClientProxy>();
    }
}

public class XmlRpcClientProxy : DispatchProxy
{
    private const string DateFormat = "yyyyMMdd'T'HH:mm:ss";

    public string Url { get; set; } = "";

    public int Timeout { get; set; } = 100000;

    public X509CertificateCollection ClientCertificates { get; } = new X509CertificateCollection();

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        if (targetMethod!.DeclaringType == typeof(IXmlRpcProxy))
        {
            PropertyInfo property = typeof(XmlRpcClientProxy).GetProperty(targetMethod.Name[4..])!;
            if (targetMethod.Name.StartsWith("set_"))
            {
                property.SetValue(this, args![0]);
                return null;
            }
            return property.GetValue(this);
        }

        XElement call = new XElement("methodCall",
            new XElement("methodName", targetMethod.GetCustomAttribute<XmlRpcMethodAttribute>()!.Method),
            new XElement("params", (args ?? []).Select(a => new XElement("param", ToValue(a)))));

        using HttpClientHandler handler = new HttpClientHandler();
        handler.ClientCertificates.AddRange(ClientCertificates);
        using HttpClient client = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(Timeout) };
        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Url)
        {
            Content = new StringContent(call.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml")
        };
        using HttpResponseMessage response = client.Send(request);
        response.EnsureSuccessStatusCode();
        XElement answer = XDocument.Load(response.Content.ReadAsStream(), LoadOptions.PreserveWhitespace).Root!;

        if (answer.Element("fault") is XElement fault)
        {
            XmlRpcStruct detail = (XmlRpcStruct)FromValue(fault.Element("value")!)!;
            throw new XmlRpcFaultException((int)detail["faultCode"]!, (string)detail["faultString"]!);
        }
        object? result = FromValue(answer.Element("params")!.Element("param")!.Element("value")!);
        // Odoo answers false where nothing is found: a nullable return type gets null
        return result is false && Nullable.GetUnderlyingType(targetMethod.ReturnType) != null ? null : result;
    }

    private static XElement ToValue(object? value)
    {
        return new XElement("value", value switch
        {
            null => new XElement("nil"),
            string s => new XElement("string", s),
            int i => new XElement("int", i.ToString(CultureInfo.InvariantCulture)),
            bool b => new XElement("boolean", b ? "1" : "0"),
            double d => new XElement("double", d.ToString("R", CultureInfo.InvariantCulture)),
            DateTime date => new XElement("dateTime.iso8601", date.ToString(DateFormat, CultureInfo.InvariantCulture)),
            IDictionary dictionary => new XElement("struct", dictionary.Keys.Cast<object>().Select(key =>
                new XElement("member", new XElement("name", key), ToValue(dictionary[key])))),
            IEnumerable items => new XElement("array", new XElement("data", items.Cast<object?>().Select(ToValue))),
            _ => throw new NotSupportedException($"{value.GetType().Name} cannot be sent by XML-RPC")
        });
    }

    private static object? FromValue(XElement value)
    {
        XElement? typed = value.Elements().FirstOrDefault();
        if (typed == null)
            return value.Value;

        return typed.Name.LocalName switch
        {
            "int" or "i4" => int.Parse(typed.Value, CultureInfo.InvariantCulture),
            "boolean" => typed.Value.Trim() == "1",
            "string" => typed.Value,
            "double" => double.Parse(typed.Value, CultureInfo.InvariantCulture),
            "dateTime.iso8601" => DateTime.ParseExact(typed.Value.Trim(), DateFormat, CultureInfo.InvariantCulture),
            "array" => typed.Element("data")!.Elements("value").Select(FromValue).ToArray(),
            "struct" => ToStruct(typed),
            "nil" => null,
            _ => throw new NotSupportedException($"XML-RPC type {typed.Name.LocalName} is not read")
        };
    }

    private static XmlRpcStruct ToStruct(XElement element)
    {
        XmlRpcStruct result = new XmlRpcStruct();
        foreach (XElement member in element.Elements("member"))
            result[member.Element("name")!.Value] = FromValue(member.Element("value")!);
        return result;
    }
}
