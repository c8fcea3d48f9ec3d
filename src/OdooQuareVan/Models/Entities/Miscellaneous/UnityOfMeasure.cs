/*
 * Unit of measure record, which orders, lines and moves refer to by its id.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;

[ModelName("uom.uom")]
public class UnityOfMeasure : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }
}
