/*
 * Operation of a bill of materials, with its work center id, bom id and sequence number.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;

[ModelName("mrp.routing.workcenter")]
public class RoutingWorkcenter : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    [ModelField("sequence")]
    public int Sequence { get; set; }

    [ModelField("workcenter_id")]
    public int WorkcenterId { get; set; }

    [ModelField("bom_id")]
    public int NomenclatureId { get; set; }

    [ModelField("time_cycle_manual")]
    public double Duree { get; set; }

    /// <summary>
    /// Defaults to manual, so a new instance written without property names sends that value for
    /// time_mode alongside the cycle time in Duree.
    /// </summary>
    [ModelField("time_mode")]
    public string? CalculDuree { get; set; } = "manual";

    [ModelField("x_studio_temps_preparation")]
    public double TempsPreparation { get; set; }

    [ModelField("x_studio_cadence")]
    public int Cadence { get; set; }
}
