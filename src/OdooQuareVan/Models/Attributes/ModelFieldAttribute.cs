namespace com.evrivo.lib.OdooQuareVan;

/// <summary>
/// Attribut pour associer une propriété à un champ d'un modèle Odoo
/// </summary>
/// <param name="name">Nom du champ sur Odoo</param>
public class ModelFieldAttribute(string name, EOdooFielType type = EOdooFielType.VALUE) : Attribute
{
    public string Name { get; set; } = name;

    /// <summary>
    /// Fixed at construction; defaults to VALUE when the attribute does not pass a type.
    /// </summary>
    public EOdooFielType Type { get; } = type;
}
