/*
 * Maintenance equipment record read by id and name only; a false name reads as null.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;

[ModelName("maintenance.equipment")]
public class MaintenanceEquipment : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }
}
