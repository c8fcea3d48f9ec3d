/*
 * Bill of materials for a product template, with a variant id from product_id that has no typed
 * counterpart. Its lines, operations and by-products each come as an id array paired with an
 * entity collection.
 */
using com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;

namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;

[ModelName("mrp.bom")]
public class Nomenclature : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("product_tmpl_id")]
    public int TemplateId { get; set; }

    [Many2OneProperty(nameof(TemplateId))]
    public ProductTemplate? Template { get; set; }

    [ModelField("product_id")]
    public int VarianteId { get; set; }

    [ModelField("product_qty")]
    public double Quantity { get; set; }

    [ModelField("product_uom_id")]
    public int UnityOfMeasureId { get; set; }

    [Many2OneProperty(nameof(UnityOfMeasureId))]
    public UnityOfMeasure? UnityOfMeasure { get; set; }

    /// <summary>
    /// Holds Odoo's raw text, not the NomenclatureType enum, whose members carry no
    /// ModelFieldAttribute.
    /// </summary>
    [ModelField("type")]
    public string? TypeNomenclature { get; set; }

    [ModelField("x_studio_create_api_id")]
    public int CreateApiId { get; set; }

    /// <summary>
    /// BomLines holds NomenclatureLine records, whose NomenclatureId maps the same bom_id relation.
    /// </summary>
    [ModelField("bom_line_ids")]
    public int[]? BomLineIds { get; set; }

    [One2ManyProperty(nameof(BomLineIds))]
    public IEnumerable<NomenclatureLine>? BomLines { get; set; }

    [ModelField("operation_ids")]
    public int[]? RoutingWorkcenterIds { get; set; }

    [One2ManyProperty(nameof(RoutingWorkcenterIds))]
    public IEnumerable<RoutingWorkcenter>? RoutingWorkcenters { get; set; }

    [ModelField("byproduct_ids")]
    public int[]? ByProductIds { get; set; }

    [One2ManyProperty(nameof(ByProductIds))]
    public IEnumerable<ByProduct>? ByProducts { get; set; }
}
