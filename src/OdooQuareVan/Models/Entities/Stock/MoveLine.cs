/*
 * Detailed line of a stock move, tied to it by MoveId, with its source and destination location
 * ids in DeId and VersId.
 */
namespace com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;

[ModelName("stock.move.line")]
public class MoveLine : IOdooEntity
{
    [ModelField("id")]
    public int Id { get; set; }

    [ModelField("move_id")]
    public int MoveId { get; set; }

    [ModelField("product_id")]
    public int ArticleId { get; set; }

    [ModelField("location_id")]
    public int DeId { get; set; }

    [ModelField("location_dest_id")]
    public int VersId { get; set; }

    /// <summary>
    /// Both quantities are doubles; whole values sent as int are widened, and false gives 0.
    /// </summary>
    [ModelField("qty_done")]
    public double DoneQantity { get; set; }

    [ModelField("reserved_uom_qty")]
    public double ReservedQuantity { get; set; }

    [ModelField("product_uom_id")]
    public int UnityOfMeasureId { get; set; }

    [ModelField("owner_id")]
    public int OwnerId { get; set; }

    [ModelField("state")]
    public string? Status { get; set; }
}
