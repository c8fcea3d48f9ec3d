/*
 * Company record read by id and name; a false name becomes null.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;

[ModelName("res.company")]
public class Company : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }
}
