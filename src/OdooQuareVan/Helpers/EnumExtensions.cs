using com.evrivo.lib.OdooQuareVan.Dao;
using System.Reflection;

namespace com.evrivo.lib.OdooQuareVan.Helpers;

public static class EnumExtensions
{
    /// <summary>
    /// Odoo value of an enum member, given by its <see cref="ModelFieldAttribute"/>
    /// </summary>
    public static string GetOdooFieldValue(this Enum value)
    {
        return value.GetType().GetField(value.ToString())!.GetCustomAttribute<ModelFieldAttribute>()!.Name;
    }

    /// <summary>
    /// Operator as written in an Odoo domain
    /// </summary>
    public static string XmlRpcValue(this OdooOperator value)
    {
        return value.GetOdooFieldValue();
    }
}
