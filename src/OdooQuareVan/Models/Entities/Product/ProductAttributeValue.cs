/*
 * Possible value of an attribute, tied to that attribute by AttributeId and labelled by Name.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Product;

[ModelName("product.attribute.value")]
public class ProductAttributeValue : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    [ModelField("attribute_id")]
    public int AttributeId { get; set; }
}
