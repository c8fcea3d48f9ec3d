/*
 * Manufacturing order. Each many2one relation is held twice: as an int property mapped to the Odoo
 * field, and as a typed property whose attribute names that int property through nameof. One2many
 * relations pair an int[] of ids with an IEnumerable of entities.
 */
using com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;

namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;

[ModelName("mrp.production")]
public class FabricationOrder : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Odoo sends a many2one as an [id, name] pair and only the id is stored here. False, meaning
    /// no record, gives 0.
    /// </summary>
    [ModelField("product_id")]
    public int ArticleId { get; set; }

    [Many2OneProperty(nameof(ArticleId))]
    public Product.Product? Article { get; set; }

    [ModelField("bom_id")]
    public int NomenclatureId { get; set; }

    [Many2OneProperty(nameof(NomenclatureId))]
    public Nomenclature? Nomenclature { get; set; }

    /// <summary>
    /// A whole quantity sent as an int is widened to double.
    /// </summary>
    [ModelField("product_qty")]
    public double QuantityToProduce { get; set; }

    [ModelField("product_uom_id")]
    public int UnityOfMeasureId { get; set; }

    [Many2OneProperty(nameof(UnityOfMeasureId))]
    public UnityOfMeasure? UnityOfMeasure { get; set; }

    /// <summary>
    /// Not nullable, so a false date from Odoo becomes DateTime.MinValue.
    /// </summary>
    [ModelField("date_planned_start")]
    public DateTime PlannedDate { get; set; }

    [ModelField("location_src_id")]
    public int EmplacementComposantId { get; set; }

    [Many2OneProperty(nameof(EmplacementComposantId))]
    public Location? EmplacementComposant { get; set; }

    /// <summary>
    /// Unlike the other locations, this id has no typed counterpart.
    /// </summary>
    [ModelField("location_dest_id")]
    public int EmplacementFinishedProductsId { get; set; }

    [ModelField("production_location_id")]
    public int EmplacementProductionId { get; set; }

    [Many2OneProperty(nameof(EmplacementProductionId))]
    public Location? EmplacementProduction { get; set; }

    [ModelField("procurement_group_id")]
    public int ProcurementGroupId { get; set; }

    [ModelField("x_studio_ligne_de_bons_de_commande_id")]
    public int LigneDeBonsDeCommandeId { get; set; }

    [ModelField("x_studio_create_api_id")]
    public int CreateApiId { get; set; }

    [ModelField("company_id")]
    public int CompanyId { get; set; }

    [Many2OneProperty(nameof(CompanyId))]
    public Company? Company { get; set; }

    [ModelField("picking_type_id")]
    public int TypeOperationId { get; set; }

    [Many2OneProperty(nameof(TypeOperationId))]
    public PickingType? TypeOperation { get; set; }

    /// <summary>
    /// The id list arrives as an array of ints. False gives null, and Program then prints a count
    /// of 0.
    /// </summary>
    [ModelField("move_raw_ids")]
    public int[]? ComponentIds { get; set; }

    [One2ManyProperty(nameof(ComponentIds))]
    public IEnumerable<Move>? Components { get; set; }

    [ModelField("move_finished_ids")]
    public int[]? FinishedProductIds { get; set; }

    [One2ManyProperty(nameof(FinishedProductIds))]
    public IEnumerable<Move>? FinishedProducts { get; set; }

    [ModelField("workorder_ids")]
    public int[]? WorkorderIds { get; set; }

    [One2ManyProperty(nameof(WorkorderIds))]
    public IEnumerable<Workorder>? Workorders { get; set; }
}
