using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Services;

namespace OdooQuareVan.Tests;

public class ProductionServiceTests
{
    [Fact]
    public async Task ListsManufacturingOrdersWithWhatTheyLinkTo()
    {
        using OdooServer odoo = new OdooServer();

        FabricationOrder order = Assert.Single(await odoo.Get<IOdooProductionService>().GetFabricationOrders());

        // The null-forgiving dereferences mean a link left unloaded fails the test with an
        // exception rather than an assertion message.
        Assert.Equal(("CAPS-A-PF", 1, 1, "Unités", "QuareVan"), (order.Article!.Name, Assert.Single(order.Article.Nomenclatures!).Id,
            order.Nomenclature!.Id, order.UnityOfMeasure!.Name, order.Company!.Name));
        Assert.Equal(("WH/Stock", "Virtual Locations/Production", "Fabrication"),
            (order.EmplacementComposant!.Name, order.EmplacementProduction!.Name, order.TypeOperation!.Name));
        Assert.Equal((2, 1, "Impression"), (Assert.Single(order.Components!).Id, Assert.Single(order.FinishedProducts!).Id, Assert.Single(order.Workorders!).Name));
    }
}
