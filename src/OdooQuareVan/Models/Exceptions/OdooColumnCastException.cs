/*
 * Thrown by OdooEntityHelper when a row value fits none of its property conversions.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Exceptions;

public class OdooColumnCastException(string message) : Exception(message)
{
}
