/*
 * Contact record. CompanyType holds Odoo's raw text, and a false value reads as null.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Res;

[ModelName("res.partner")]
public class Partner : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    [ModelField("company_type")]
    public string? CompanyType { get; set; }
}
