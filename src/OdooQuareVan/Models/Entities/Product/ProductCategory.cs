/*
 * Entity for the Odoo model product.category, carrying only its id and name.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Product;

[ModelName("product.category")]
public class ProductCategory : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }
}
