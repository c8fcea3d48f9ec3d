/*
 * Error type that adds nothing to Exception except its own type.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Exceptions;

public class OdooEntityException(string message) : Exception(message)
{
}
