/*
 * By-product line of a bill of materials. The product arrives as an [id, name] pair and only the
 * id is kept.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;

[ModelName("mrp.bom.byproduct")]
public class ByProduct : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("product_id")]
    public int ArticleId { get; set; }

    [ModelField("product_qty")]
    public double Quantity { get; set; }
}
