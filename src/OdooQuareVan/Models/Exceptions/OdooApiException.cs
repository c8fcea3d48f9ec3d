/*
 * Error type that carries only a message, with no extra data.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Exceptions;

public class OdooApiException(string message) : Exception(message)
{
}
