namespace com.evrivo.lib.OdooQuareVan;

/// <summary>
/// Type of a bill of materials
/// </summary>
public enum NomenclatureType
{
    NORMAL,
    PHANTOM
}
