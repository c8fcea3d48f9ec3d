namespace com.evrivo.lib.OdooQuareVan;

/// <summary>
/// Attribut pour marquer une propriété comme une relation One2Many vers un autre modèle
/// </summary>
/// <param name="name">Nom de relation inverse sur Odoo</param>
class One2ManyPropertyAttribute(string name) : Attribute
{
    /// <summary>
    /// Names the inverse relation on Odoo, not this property's own field.
    /// </summary>
    public string Name { get; set; } = name;
}
