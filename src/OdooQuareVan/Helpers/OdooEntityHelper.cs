/*
 * Converts between entity classes and Odoo's XML-RPC values by reflecting over the properties that
 * carry a ModelFieldAttribute. GetFields supplies that property list to every other method:
 * GetFieldNames turns it into the field names to request, FromXmlRpcStructArray fills new entities
 * from result rows through ToPropertyValue, and ToXmlRpcStruct builds a struct from one entity.
 * Dates are written and parsed as text in the single DateFormat, and nothing is kept between
 * calls.
 */
using com.evrivo.lib.OdooQuareVan.Models.Entities;
using com.evrivo.lib.OdooQuareVan.Models.Exceptions;
using Horizon.XmlRpc.Core;
using System.Globalization;
using System.Reflection;

namespace com.evrivo.lib.OdooQuareVan.Helpers;

/// <summary>
/// Mapping between entities and the XML-RPC values of Odoo
/// </summary>
internal static class OdooEntityHelper
{
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

    public static string GetModelName<T>()
    {
        // Throws NullReferenceException when T has no ModelNameAttribute.
        return typeof(T).GetCustomAttribute<ModelNameAttribute>()!.Name;
    }

    public static string[] GetFieldNames<T>()
    {
        return GetFields(typeof(T)).Select(f => f.Field.Name).ToArray();
    }

    /// <summary>
    /// Map search_read rows to entities
    /// </summary>
    /// <exception cref="OdooColumnCastException"></exception>
    public static IEnumerable<T> FromXmlRpcStructArray<T>(XmlRpcStruct[] rows) where T : IOdooEntity, new()
    {
        // The property list is built once and reused for every row. A field missing from a row
        // leaves its property at the default value, and an empty rows array gives an empty list.
        List<(PropertyInfo Property, ModelFieldAttribute Field)> fields = GetFields(typeof(T)).ToList();
        List<T> elements = new List<T>();
        foreach (XmlRpcStruct row in rows)
        {
            T element = new T();
            foreach ((PropertyInfo property, ModelFieldAttribute field) in fields)
            {
                if (row.ContainsKey(field.Name))
                    property.SetValue(element, ToPropertyValue(row[field.Name], property, field.Name));
            }
            elements.Add(element);
        }
        return elements;
    }

    /// <summary>
    /// Odoo values of the named properties, or of every non-null field but the id when no name is given
    /// </summary>
    public static XmlRpcStruct ToXmlRpcStruct(this IOdooEntity element, bool withId, params string[] propertyNames)
    {
        XmlRpcStruct result = new XmlRpcStruct();
        foreach ((PropertyInfo property, ModelFieldAttribute field) in GetFields(element.GetType()))
        {
            object? value = property.GetValue(element);
            // Id is written only when withId is set. When names are given, other properties are
            // chosen by their C# name, even if null; otherwise they are written when non-null.
            // With no names, int, double and bool properties are therefore always sent, 0
            // included.
            bool written = property.Name == nameof(IOdooEntity.Id)
                ? withId
                : propertyNames.Length > 0 ? propertyNames.Contains(property.Name) : value != null;
            if (written)
            {
                // Odoo uses false for an empty value, so null becomes false. A List<int> of ids
                // becomes an int array.
                result[field.Name] = value switch
                {
                    null => false,
                    DateTime date => date.ToString(DateFormat, CultureInfo.InvariantCulture),
                    IEnumerable<int> ids => ids.ToArray(),
                    _ => value
                };
            }
        }
        return result;
    }

    private static IEnumerable<(PropertyInfo Property, ModelFieldAttribute Field)> GetFields(Type type)
    {
        foreach (PropertyInfo property in type.GetProperties())
        {
            if (property.GetCustomAttribute<ModelFieldAttribute>() is ModelFieldAttribute field)
                yield return (property, field);
        }
    }

    /// <summary>
    /// The cases are tried in order. A many2one pair such as [7, "Units"] gives 7 for an int
    /// property. False gives 0 for int, and null for int?, int[] or string, because Activator
    /// returns null for a Nullable type.
    /// </summary>
    private static object? ToPropertyValue(object? value, PropertyInfo property, string fieldName)
    {
        Type type = property.PropertyType;
        Type valueType = Nullable.GetUnderlyingType(type) ?? type;
        switch (value)
        {
            case null:
                return null;
            case false when type != typeof(bool):
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            case object[] { Length: 2 } many2one when many2one[0] is int id && valueType == typeof(int):
                return id;
            case object[] items when type == typeof(int[]) && items.All(i => i is int):
                return items.Cast<int>().ToArray();
            // A whole number sent as an int, such as 5, becomes 5.0 for a double property.
            case int number when valueType == typeof(double):
                return (double)number;
            // Text that does not match DateFormat falls through and ends in
            // OdooColumnCastException.
            case string text when valueType == typeof(DateTime)
                && DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date):
                return date;
        }
        if (type.IsInstanceOfType(value))
            return value;
        throw new OdooColumnCastException($"Field {fieldName} value {value} cannot be cast to {property.DeclaringType?.Name}.{property.Name} ({type.Name})");
    }
}
