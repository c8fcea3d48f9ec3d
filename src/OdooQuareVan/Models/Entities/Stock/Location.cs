/*
 * Entity for the Odoo model stock.location, carrying its id and name.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;

[ModelName("stock.location")]
public class Location : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }
}
