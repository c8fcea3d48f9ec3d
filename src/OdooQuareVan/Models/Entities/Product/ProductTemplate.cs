/*
 * Product template whose variants come as an id array beside the Variantes collection; each
 * Product keeps the template id in TemplateId.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Product;

[ModelName("product.template")]
public class ProductTemplate : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    [ModelField("default_code")]
    public string? DefaultCode { get; set; }

    [ModelField("product_variant_ids")]
    public int[]? VarianteIds { get; set; }

    [One2ManyProperty(nameof(VarianteIds))]
    public IEnumerable<Product>? Variantes { get; set; }
}
