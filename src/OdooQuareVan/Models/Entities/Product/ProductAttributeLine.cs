/*
 * Attribute line of a product template, holding the attribute and template ids and an int array of
 * the chosen value ids.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Product;

[ModelName("product.template.attribute.line")]
public class ProductAttributeLine : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("attribute_id")]
    public int AttributeId { get; set; }

    [ModelField("product_tmpl_id")]
    public int TemplateId { get; set; }

    [ModelField("value_ids")]
    public int[]? valueIds { get; set; }
}
