namespace com.evrivo.lib.OdooQuareVan;

/// <summary>
/// Type of a field mapped by <see cref="ModelFieldAttribute"/>
/// </summary>
public enum EOdooFielType
{
    VALUE
}
