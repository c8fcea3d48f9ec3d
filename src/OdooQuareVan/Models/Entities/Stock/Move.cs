/*
 * Stock move. FabricationOrder keeps its component moves and its finished moves as collections of
 * this type.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;

[ModelName("stock.move")]
public class Move : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    [ModelField("product_id")]
    public int ArticleId { get; set; }

    /// <summary>
    /// Held as a double, so a whole value sent as an int is widened.
    /// </summary>
    [ModelField("product_uom_qty")]
    public double QuantiteAConsommer { get; set; }

    [ModelField("product_uom")]
    public int UnityOfMeasureId { get; set; }

    [ModelField("location_id")]
    public int EmplacementOrigineId { get; set; }

    [ModelField("location_dest_id")]
    public int EmplacementDestId { get; set; }

    /// <summary>
    /// Two links to manufacturing orders, production_id and raw_material_production_id, each 0 when
    /// Odoo sends false.
    /// </summary>
    [ModelField("production_id")]
    public int ProductionFabricationOrderId { get; set; }

    [ModelField("raw_material_production_id")]
    public int FabricationOrderId { get; set; }

    [ModelField("group_id")]
    public int ProcurementGroupId { get; set; }

    [ModelField("propagate_cancel")]
    public bool PropagateCancel { get; set; }

    /// <summary>
    /// Nullable, so a move with no bill line reads as null rather than 0.
    /// </summary>
    [ModelField("bom_line_id")]
    public int? BomLineId { get; set; }

    [ModelField("warehouse_id")]
    public int WarehouseId { get; set; }
}
