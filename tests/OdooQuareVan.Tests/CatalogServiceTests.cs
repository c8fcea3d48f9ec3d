/*
 * Checks the catalog service against the records each new OdooServer starts with. The tests cover
 * product and bill listings with their linked records filled, subsets by category or by a missing
 * bill, added records read back through OdooServer.Read, and the reload done by InitDataContext.
 */
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using com.evrivo.lib.OdooQuareVan.Services;

namespace OdooQuareVan.Tests;

public class CatalogServiceTests
{
    [Fact]
    public async Task ListsAllProductsWithWhatTheyLinkTo()
    {
        using OdooServer odoo = new OdooServer();
        // Per the asserts below, the returned id is a fifth product that shares product 2's
        // template and has one variant value named Or.
        int gold = await odoo.Get<IOdooUpdateService>().CreateOrGetVariante(2, "Or", "Couleur");

        List<Product> products = (await odoo.Get<IOdooCatalogService>().GetAllProducts()).ToList();

        Assert.Equal(5, products.Count);
        Product caps = products.Single(p => p.Id == 1);
        // Category and template are read without any further call, so the listing must have filled
        // them itself.
        Assert.Equal(("Produits finis", "CAPS-A-PF"), (caps.ProductCategory!.Name, caps.Template!.Name));
        Assert.Equal([1], caps.Template.Variantes!.Select(v => v.Id));
        // Order() makes the check independent of the order the lines come back in; product 1 has
        // exactly one bill, with components 3 and 4.
        Assert.Equal([3, 4], Assert.Single(caps.Nomenclatures!).BomLines!.Select(l => l.ComponentId).Order());
        Assert.Equal("Or", Assert.Single(products.Single(p => p.Id == gold).VarianteValues!).Name);
        // Product 2's template now lists its first variant and the one added above, in either
        // order.
        Assert.Equal([2, gold], products.Single(p => p.Id == 2).Template!.Variantes!.Select(v => v.Id).Order());
    }

    [Fact]
    public async Task ListsBillsOfMaterialsWithWhatTheyLinkTo()
    {
        using OdooServer odoo = new OdooServer();

        Nomenclature bom = Assert.Single(await odoo.Get<IOdooCatalogService>().GetNomenclatures());

        // The bill's template, unit and two lines must all be filled by this one call.
        Assert.Equal(("CAPS-A-PF", "Unités", 2), (bom.Template!.Name, bom.UnityOfMeasure!.Name, bom.BomLines!.Count()));
        Assert.Equal("Impression", Assert.Single(bom.RoutingWorkcenters!).Name);
        Assert.Equal(4, Assert.Single(bom.ByProducts!).ArticleId);
    }

    [Fact]
    public async Task ListsFinishedProducts()
    {
        using OdooServer odoo = new OdooServer();
        // This is an exact sequence compare, so the finished products must come back in this
        // order.
        Assert.Equal(["CAPS-A-PF", "CAPS-B-PF"], (await odoo.Get<IOdooCatalogService>().GetFinishedProducts()).Select(p => p.Name));
    }

    [Fact]
    public async Task ListsProductsWithoutBillOfMaterials()
    {
        using OdooServer odoo = new OdooServer();
        // Product 1, the only one with a bill, is left out, and the rest come back in id order.
        Assert.Equal([2, 3, 4], (await odoo.Get<IOdooCatalogService>().GetProductsWithoutBom()).Select(p => p.Id));
    }

    [Fact]
    public async Task ListsFinishedProductsWithoutBillOfMaterials()
    {
        using OdooServer odoo = new OdooServer();

        Product product = Assert.Single(await odoo.Get<IOdooCatalogService>().GetFinishedProductsWithoutNomenclature());

        // Only CAPS-B-PF qualifies, and its three linked records must be filled so their display
        // names can be read.
        Assert.Equal(("CAPS-B-PF", "Droite", "Tête bombée", "Découpe laser"),
            (product.Name, product.Conicite!.DisplayName, product.TypeTete!.DisplayName, product.Decoupe!.DisplayName));
    }

    [Fact]
    public async Task ListsProductsOfACategory()
    {
        using OdooServer odoo = new OdooServer();
        // Category 6 holds a single product in the starting data.
        Assert.Equal("SF TETE 40", Assert.Single(await odoo.Get<IOdooCatalogService>().GetProductsByCategoryId(6)).Name);
    }

    [Fact]
    public async Task ListsProductFamiliesByCategoryName()
    {
        using OdooServer odoo = new OdooServer();
        IOdooCatalogService catalog = odoo.Get<IOdooCatalogService>();

        Assert.Equal("COMPLEXE ALU 30", Assert.Single(await catalog.GetSkirtComplexProducts()).Name);
        // Several names merge into one list; the second name adds the one product of that category
        // after the two finished ones.
        Assert.Equal(["CAPS-A-PF", "CAPS-B-PF", "SF TETE 40"], (await catalog.GetProductsByCategoryNames("Produits finis", "Semi fini de tête")).Select(p => p.Name));

        IOdooCatalogService fresh = odoo.Get<IOdooCatalogService>();
        // A service just taken from Get runs two queries at once, and the name query must still
        // return only the finished products.
        IEnumerable<Product>[] together = await Task.WhenAll(fresh.GetFinishedProducts(), fresh.GetProductsByCategoryNames("Produits finis"));
        Assert.Equal(["CAPS-A-PF", "CAPS-B-PF"], together[1].Select(p => p.Name));
    }

    [Fact]
    public async Task AddsRecords()
    {
        using OdooServer odoo = new OdooServer();
        IOdooCatalogService catalog = odoo.Get<IOdooCatalogService>();

        Product product = await catalog.AddProduct(new Product { Name = "CAPS-E-PF", CategoryId = 19, UnityOfMeasureId = 1 });
        Assert.Equal(("CAPS-E-PF", 19), (product.Name, product.CategoryId));
        // The template read back by TemplateId must carry the new product's name.
        Assert.Equal("CAPS-E-PF", (await odoo.Read<ProductTemplate>(product.TemplateId)).Name);

        // The lines are sent inside the bill, so one call adds both.
        Nomenclature bom = await catalog.AddNomenclature(new Nomenclature
        {
            TemplateId = product.TemplateId, Quantity = 100, UnityOfMeasureId = 1,
            BomLines = [new NomenclatureLine { ComponentId = 3, Quantity = 0.5, UnityOfMeasureId = 2 }]
        });
        // The returned line carries the new bill's id, and the stored bill lists exactly one line,
        // with component 3.
        Assert.Equal(bom.Id, Assert.Single(bom.BomLines!).NomenclatureId);
        int lineId = Assert.Single((await odoo.Read<Nomenclature>(bom.Id)).BomLineIds!);
        Assert.Equal(3, (await odoo.Read<NomenclatureLine>(lineId)).ComponentId);

        DateTime start = new DateTime(2026, 12, 10, 6, 0, 0);
        FabricationOrder order = await catalog.AddFabricationOrder(new FabricationOrder { ArticleId = product.Id, NomenclatureId = bom.Id, QuantityToProduce = 100, UnityOfMeasureId = 1, PlannedDate = start });
        Assert.Equal((product.Id, bom.Id, start), (order.ArticleId, order.NomenclatureId, order.PlannedDate));

        WorkcenterProductivity entry = await catalog.AddSuivisHoraire(new WorkcenterProductivity { WorkcenterId = 1, WorkorderId = 1, DateStart = start });
        Assert.Equal((1, 1, start, null), (entry.WorkcenterId, entry.WorkorderId, entry.DateStart, entry.DateEnd));
    }

    [Fact]
    public async Task ReloadsTheReferenceListsOnInit()
    {
        using OdooServer odoo = new OdooServer();
        IOdooCatalogService catalog = odoo.Get<IOdooCatalogService>();
        IOdooGeneralService general = odoo.Get<IOdooGeneralService>();
        Assert.Empty(await catalog.GetProductsByCategoryNames("Capsules"));

        ProductCategory category = await general.Add(new ProductCategory { Name = "Capsules" });
        await general.Add(new Product { Name = "CAPS-F", CategoryId = category.Id }, [nameof(Product.Name), nameof(Product.CategoryId)]);
        // Records added through the general service stay unseen by the name query until the reload
        // below.
        Assert.Empty(await catalog.GetProductsByCategoryNames("Capsules"));

        await catalog.InitDataContext();
        Assert.Equal("CAPS-F", Assert.Single(await catalog.GetProductsByCategoryNames("Capsules")).Name);
    }
}
