/*
 * Time entry of a work center for a work order.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;

[ModelName("mrp.workcenter.productivity")]
public class WorkcenterProductivity : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("workcenter_id")]
    public int WorkcenterId { get; set; }

    [ModelField("workorder_id")]
    public int WorkorderId { get; set; }

    [ModelField("loss_id")]
    public int LossId { get; set; }

    /// <summary>
    /// A false DateStart becomes DateTime.MinValue, whereas a false DateEnd becomes null, and a
    /// null DateEnd is written back as false.
    /// </summary>
    [ModelField("date_start")]
    public DateTime DateStart { get; set; }

    [ModelField("date_end")]
    public DateTime? DateEnd { get; set; }
}
