/*
 * Builds one Odoo domain leaf of the form [left, operator, right] for entity type T. A lambda can
 * name either side, in which case the property's ModelFieldAttribute name replaces it as the field
 * string. The plain constructor stores both values as given, and ToXmlRpcCondition yields the
 * triple that GetByCondition sends.
 */
using com.evrivo.lib.OdooQuareVan.Helpers;
using com.evrivo.lib.OdooQuareVan.Models.Entities;
using Horizon.XmlRpc.Core;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace com.evrivo.lib.OdooQuareVan.Dao
{
    public class OdooCondition<T> where T : IOdooEntity, new()
    {
        internal object Value1 { get; set; }

        internal OdooOperator Operator { get; set; }

        internal object Value2 { get; set; }

        /// <summary>
        /// Chains to the plain constructor with an empty left side, then replaces Value1 with the
        /// field name resolved from the lambda.
        /// </summary>
        public OdooCondition(Expression<Func<T, object>> property, OdooOperator @operator, object value) : this("", @operator, value)
        {
            string parameterName = property.Parameters.FirstOrDefault()?.Name ?? "";
            string bodyString = property.Body.ToString();
            // handle cast
            Match bodyMatch = Regex.Match(bodyString, parameterName + @"\.\w*");
            if (bodyMatch.Success)
            {
                bodyString = bodyMatch.Value;
            }

            // Strips the parameter name and dot, so e.Name gives Name.
            string memberName = bodyString.Substring(parameterName.Length + 1);
            // The name must be a public property declared on or inherited by T.
            PropertyInfo memberProperty = typeof(T).GetProperty(memberName);
            if (memberProperty == null)
            {
                throw new ArgumentException($"must point on direct property of {typeof(T).Name} object", nameof(property));
            }

            ModelFieldAttribute? modelFieldAttribute = memberProperty.GetCustomAttribute<ModelFieldAttribute>();
            if (modelFieldAttribute == null)
            {
                throw new ArgumentException($"pointed property has no {typeof(ModelFieldAttribute).Name}", nameof(property));
            }

            // The stored value is the Odoo field name from the attribute, not the C# property
            // name.
            Value1 = modelFieldAttribute.Name;
        }

        /// <summary>
        /// Mirrors the constructor above but resolves the lambda into the right side, Value2.
        /// </summary>
        public OdooCondition(object value, OdooOperator @operator, Expression<Func<T, object>> property) : this(value, @operator, "")
        {
            string parameterName = property.Parameters.FirstOrDefault()?.Name ?? "";
            string bodyString = property.Body.ToString();
            // handle cast
            Match bodyMatch = Regex.Match(bodyString, parameterName + @"\.\w*");
            if (bodyMatch.Success)
            {
                bodyString = bodyMatch.Value;
            }

            string memberName = bodyString.Substring(parameterName.Length + 1);
            PropertyInfo memberProperty = typeof(T).GetProperty(memberName);
            if (memberProperty == null)
            {
                throw new ArgumentException($"must point on direct property of {typeof(T).Name} object", nameof(property));
            }

            ModelFieldAttribute? modelFieldAttribute = memberProperty.GetCustomAttribute<ModelFieldAttribute>();
            if (modelFieldAttribute == null)
            {
                throw new ArgumentException($"pointed property has no {typeof(ModelFieldAttribute).Name}", nameof(property));
            }

            Value2 = modelFieldAttribute.Name;
        }

        public OdooCondition(object value1, OdooOperator @operator, object value2)
        {
            Value1 = value1;
            Operator = @operator;
            Value2 = value2;
        }

        public object[] ToXmlRpcCondition()
        {
            // The operator is converted through its XmlRpcValue extension; GetByIds uses
            // OdooOperator.IN here with an id array as the right side.
            return new object[] { Value1, Operator.XmlRpcValue(), Value2 };
        }

    }
}
