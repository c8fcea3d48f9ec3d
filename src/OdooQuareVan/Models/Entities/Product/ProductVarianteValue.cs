/*
 * Attribute value as set on a template. Product.VarianteValues holds these, and LineId and ValueId
 * keep ids only.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Product;

[ModelName("product.template.attribute.value")]
public class ProductVarianteValue : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    [ModelField("product_tmpl_id")]
    public int TemplateId { get; set; }

    [ModelField("attribute_line_id")]
    public int LineId { get; set; }

    [ModelField("product_attribute_value_id")]
    public int ValueId { get; set; }
}
