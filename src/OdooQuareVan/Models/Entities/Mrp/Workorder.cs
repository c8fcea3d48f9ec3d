/*
 * Work order whose order id is in FabricationOrderId; FabricationOrder lists these through
 * WorkorderIds.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;

[ModelName("mrp.workorder")]
public class Workorder : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    [ModelField("production_id")]
    public int FabricationOrderId { get; set; }

    [ModelField("workcenter_id")]
    public int WorkcenterId { get; set; }

    [ModelField("duration_expected")]
    public double Duration { get; set; }

    [ModelField("product_id")]
    public int ArticleId { get; set; }

    [ModelField("product_uom_id")]
    public int UnityOfMeasureId { get; set; }

    /// <summary>
    /// Nullable, unlike FabricationOrder.PlannedDate: a false date reads as null, and null is
    /// written as false.
    /// </summary>
    [ModelField("date_planned_start")]
    public DateTime? PlannedDate { get; set; }
}
