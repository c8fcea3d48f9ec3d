namespace com.evrivo.lib.OdooQuareVan;

/// <summary>
/// Attribut pour donner un nom spécifique à un modèle Odoo
/// </summary>
/// <param name="name">Nom du modèle Odoo</param>
public class ModelNameAttribute(string name) : Attribute
{
    /// <summary>
    /// The Odoo model name, independent of the C# class name; it can be reassigned after
    /// construction.
    /// </summary>
    public string Name { get; set; } = name;
}
