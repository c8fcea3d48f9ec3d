/*
 * Entity for the Odoo model stock.picking.type, carrying only its id and name.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;

[ModelName("stock.picking.type")]
public class PickingType : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }
}
