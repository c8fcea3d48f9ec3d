/*
 * Component line of a bill of materials, with its bill and its component kept as ids only.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;

[ModelName("mrp.bom.line")]
public class NomenclatureLine : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("bom_id")]
    public int NomenclatureId { get; set; }

    [ModelField("product_id")]
    public int ComponentId { get; set; }

    [ModelField("product_qty")]
    public double Quantity { get; set; }

    [ModelField("product_uom_id")]
    public int UnityOfMeasureId { get; set; }

    /// <summary>
    /// Read as double, so an int from Odoo is widened; Product maps the same field names to int.
    /// </summary>
    [ModelField("x_studio_pas")]
    public double Pas { get; set; }

    [ModelField("x_studio_laize")]
    public double Laize { get; set; }

    [ModelField("x_studio_outillage_id")]
    public int OutillageId { get; set; }
}
