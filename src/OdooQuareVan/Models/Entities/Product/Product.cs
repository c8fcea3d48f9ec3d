/*
 * Product variant with its template, category, bill-of-materials ids and many custom fields.
 * Many2one fields are kept as ids, each typed companion linked to its id by nameof, and one2many
 * fields are id arrays with an entity collection beside them. Type and Tracking hold raw Odoo
 * text, which can be compared with the values that GetOdooFieldValue gives for TypeProduct and
 * TrackingProduct.
 */
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Studio;

namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Product;

[ModelName("product.product")]
public class Product : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("name")]
    public string? Name { get; set; }

    [ModelField("default_code")]
    public string? DefaultCode { get; set; }

    [ModelField("categ_id")]
    public int CategoryId { get; set; }

    [Many2OneProperty(nameof(CategoryId))]
    public ProductCategory? ProductCategory { get; set; }

    [ModelField("product_tmpl_id")]
    public int TemplateId { get; set; }

    [Many2OneProperty(nameof(TemplateId))]
    public ProductTemplate? Template { get; set; }

    /// <summary>
    /// Nullable, so an empty client reads as null rather than 0, while a pair still yields its id.
    /// </summary>
    [ModelField("x_studio_client_id")]
    public int? PartnerId { get; set; }

    /// <summary>
    /// An id list with no entity collection beside it; false gives null.
    /// </summary>
    [ModelField("x_studio_contact_ids")]
    public int[]? LinkedContacts { get; set; }

    /// <summary>
    /// Bool properties are exempt from the false-to-default rule, so false reads as false.
    /// </summary>
    [ModelField("sale_ok")]
    public bool SaleOk { get; set; }

    [ModelField("purchase_ok")]
    public bool PurchaseOk { get; set; }

    /// <summary>
    /// For example, TypeProduct.STOCKABLE.GetOdooFieldValue() gives "product", the text to compare
    /// with here.
    /// </summary>
    [ModelField("type")]
    public string? Type { get; set; }

    [ModelField("tracking")]
    public string? Tracking { get; set; }

    [ModelField("uom_id")]
    public int UnityOfMeasureId { get; set; }

    [ModelField("uom_po_id")]
    public int UnityOfMeasureBuyId { get; set; }

    [ModelField("product_template_attribute_value_ids")]
    public int[]? VarianteValueIds { get; set; }

    [One2ManyProperty(nameof(VarianteValueIds))]
    public IEnumerable<ProductVarianteValue>? VarianteValues { get; set; }

    [ModelField("bom_ids")]
    public int[]? NomenclatureIds { get; set; }

    /// <summary>
    /// Program counts this collection to print the number of bills of materials, and prints 0 when
    /// it is null.
    /// </summary>
    [One2ManyProperty(nameof(NomenclatureIds))]
    public IEnumerable<Nomenclature>? Nomenclatures { get; set; }

    [ModelField("x_studio_conicite_id")]
    public int IdConicite { get; set; }

    [Many2OneProperty(nameof(IdConicite))]
    public StudioConicite? Conicite { get; set; }

    [ModelField("x_studio_type_tete_id")]
    public int IdTypeTete { get; set; }

    [Many2OneProperty(nameof(IdTypeTete))]
    public StudioHead? TypeTete { get; set; }

    [ModelField("x_studio_decoupe_id")]
    public int IdDecoupe { get; set; }

    [Many2OneProperty(nameof(IdDecoupe))]
    public StudioDecoupe? Decoupe { get; set; }

    [ModelField("x_studio_centilisation_id")]
    public int CentilisationId { get; set; }

    [ModelField("x_studio_gaufrage_id")]
    public int GaufrageId { get; set; }

    [ModelField("x_studio_complexe_id")]
    public int ComplexeId { get; set; }

    [ModelField("x_studio_mention_fiscale_id")]
    public int MentionFiscaleId { get; set; }

    /// <summary>
    /// Int properties accept only int values, so a fractional number from Odoo throws
    /// OdooColumnCastException.
    /// </summary>
    [ModelField("x_studio_hauteur")]
    public int Height { get; set; }

    [ModelField("x_studio_lien_sharepoint")]
    public string? LienSharePoint { get; set; }

    [ModelField("x_studio_crd")]
    public bool CrdPF { get; set; }

    [ModelField("x_studio_numero_bat")]
    public string? BatNumber { get; set; }

    [ModelField("x_studio_specifique_client")]
    public bool ClientSpecific { get; set; }

    [ModelField("x_studio_create_api_id")]
    public int CreateApiId { get; set; }

    /// <summary>
    /// Uses the same field names as NomenclatureLine.Pas and Laize, but as int here.
    /// </summary>
    [ModelField("x_studio_pas")]
    public int Step { get; set; }

    [ModelField("x_studio_laize")]
    public int LaizeSF { get; set; }

    [ModelField("x_studio_semi_fini_generique")]
    public bool IsGenericHalfProduct { get; set; }
}
