/*
 * Entity for the Odoo model x_type_tete, carrying only id and display_name.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Studio;

[ModelName("x_type_tete")]
public class StudioHead : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("display_name")]
    public string? DisplayName { get; set; }
}
