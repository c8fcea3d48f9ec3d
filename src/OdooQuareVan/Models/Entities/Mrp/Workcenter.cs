/*
 * Entity for the Odoo model mrp.workcenter, carrying its id and name.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;

[ModelName("mrp.workcenter")]
public class Workcenter : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }
}
