/// <summary>
/// Holds a double quantity with integer product, location and unit identifiers.
/// </summary>
public class StockData
{
    public int ProductId { get; set; }

    public int LocationId { get; set; }

    public int UomId { get; set; }

    public double Quantity { get; set; }
}
