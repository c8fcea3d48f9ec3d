namespace com.evrivo.lib.OdooQuareVan;

/// <summary>
/// Attribut pour marquer une propriété comme une relation Many2One vers un autre modèle
/// </summary>
/// <param name="name">Nom de la relation sur Odoo</param>
class Many2OnePropertyAttribute(string name) : Attribute
{
    /// <summary>
    /// Holds the Odoo relation name; with no access modifier the class is internal, so only this
    /// assembly can apply it.
    /// </summary>
    public string Name { get; set; } = name;
}
