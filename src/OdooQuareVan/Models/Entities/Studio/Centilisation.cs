/*
 * Entity for the Odoo model x_centilisation, carrying only id and display_name.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Studio;

[ModelName("x_centilisation")]
public class Centilisation : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("display_name")]
    public string? DisplayName { get; set; }
}
