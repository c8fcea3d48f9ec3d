/*
 * Product attribute. CreateVariant starts as always, so it is sent unless cleared.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Product;

[ModelName("product.attribute")]
public class ProductAttribute : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    [ModelField("create_variant")]
    public string? CreateVariant { get; set; } = "always";
}
