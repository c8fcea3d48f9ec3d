/*
 * Entity for the Odoo model res.users, carrying its id and name.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Res;

[ModelName("res.users")]
public class User : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }
}
