/*
 * Checks the general service against the records each new OdooServer starts with. The tests cover
 * adds with all or only named fields, reads by id and deletes, and paging. They also cover filters
 * by typed condition, raw domain or specification with inclusions, the fixed reference queries,
 * the field dump and the stock per unit.
 */
using com.evrivo.lib.OdooQuareVan.Dao;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Res;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;
using com.evrivo.lib.OdooQuareVan.Services;

namespace OdooQuareVan.Tests;

public class GeneralServiceTests
{
    [Fact]
    public async Task AddsReadsAndDeletes()
    {
        using OdooServer odoo = new OdooServer();
        IOdooGeneralService general = odoo.Get<IOdooGeneralService>();

        Partner person = await general.Add(new Partner { Name = "Léa Petit", CompanyType = "person" });
        // With a field list only Name is written, so the company type set on the object is
        // expected back null.
        Partner named = await general.Add(new Partner { Name = "Caves Roux", CompanyType = "company" }, [nameof(Partner.Name)]);
        Assert.Equal(("Léa Petit", "person"), (person.Name, person.CompanyType));
        Assert.Equal(("Caves Roux", null), (named.Name, named.CompanyType));
        Assert.Equal("Léa Petit", (await general.GetById<Partner>(person.Id))!.Name);

        await general.DeleteById<Partner>(person.Id);
        // A service taken anew reads null after the delete, not an exception.
        Assert.Null(await odoo.Get<IOdooGeneralService>().GetById<Partner>(person.Id));
    }

    [Fact]
    public async Task ReadsPageByPage()
    {
        using OdooServer odoo = new OdooServer();
        IOdooGeneralService general = odoo.Get<IOdooGeneralService>();

        // Taking 2 after skipping 1 yields locations 2 and 3.
        Assert.Equal([2, 3], (await general.GetAll<Location>(2, 1)).Select(l => l.Id));
        // With 19 categories and a page size of 5, the enumeration ends on a shorter page, which
        // must still be read to give ids 1 to 19 in order.
        Assert.Equal(Enumerable.Range(1, 19), await general.GetAllPaginated<ProductCategory>(5).Select(c => c.Id).ToListAsync());
    }

    [Fact]
    public async Task FiltersByConditionsAndDomains()
    {
        using OdooServer odoo = new OdooServer();
        IOdooGeneralService general = odoo.Get<IOdooGeneralService>();

        // Exactly one partner in the starting data has company type person.
        Assert.Equal("Jean Martin", Assert.Single(await general.GetFiltered(new OdooCondition<Partner>(p => p.CompanyType, OdooOperator.EQUAL, "person"))).Name);
        // In Odoo's prefix domain notation the leading pipe ORs the next two terms, so products of
        // category 1 or 6 match.
        Assert.Equal([3, 4], (await general.GetByCondition<Product>(["|", new object[] { "categ_id", "=", 1 }, new object[] { "categ_id", "=", 6 }])).Select(p => p.Id));
    }

    [Fact]
    public async Task SearchesBySpecification()
    {
        using OdooServer odoo = new OdooServer();
        IOdooGeneralService general = odoo.Get<IOdooGeneralService>();
        // IN over categories 1 and 19 matches products 1 to 3; skipping 1 and taking 2 leaves
        // products 2 and 3, whose categories the inclusion then fills.
        OdooSpecification<Product> specification = new OdooSpecification<Product>
        {
            Conditions = [new OdooCondition<Product>(p => p.CategoryId, OdooOperator.IN, new[] { 1, 19 })],
            Includes = OdooDataInclude.Build<Product>(p => p.ProductCategory),
            Skip = 1,
            Take = 2
        };

        Assert.Equal([(2, "Produits finis"), (3, "Complexe")], (await general.GetBySpecification(specification)).Select(p => (p.Id, p.ProductCategory!.Name)));

        specification.Context = new OdooDataContext();
        // The new context holds only category 19, under another name, and IncludeOnlyFromContext
        // is set, so the inclusion reads from that context. Product 2 gets the cached name, and
        // product 3, whose category 1 is absent there, gets none.
        specification.Context.Add([new ProductCategory { Id = 19, Name = "En cache" }]);
        specification.IncludeOnlyFromContext = true;
        specification.Includes = OdooDataInclude.Build<Product>(p => p.ProductCategory);
        Assert.Equal([(2, "En cache"), (3, null)], (await general.GetBySpecification(specification)).Select(p => (p.Id, p.ProductCategory?.Name)));
    }

    [Fact]
    public async Task ListsProductsOfCategoriesWithIncludePaths()
    {
        using OdooServer odoo = new OdooServer();

        // Dotted paths fill two levels: bills with their lines, and the template with its
        // variants.
        List<Product> products = (await odoo.Get<IOdooGeneralService>().GetProductsByCategoryIds([19], "Nomenclatures.BomLines", "Template.Variantes")).ToList();

        Assert.Equal([1, 2], products.Select(p => p.Id));
        Assert.Equal(2, Assert.Single(products[0].Nomenclatures!).BomLines!.Count());
        Assert.Equal([2], products[1].Template!.Variantes!.Select(v => v.Id));
    }

    [Fact]
    public async Task ListsReferenceRecords()
    {
        using OdooServer odoo = new OdooServer();
        IOdooGeneralService general = odoo.Get<IOdooGeneralService>();

        Assert.Equal(4, (await general.GetLocations()).Count());
        Assert.Equal(["Fabrication", "Livraisons"], (await general.GetPickingTypes()).Select(p => p.Name));
        Assert.Equal(["Cylindre 120", "Poinçon 30"], (await general.GetTools()).Select(t => t.Name));
        Assert.Equal(["Impression", "Formage"], (await general.GetWorkCenters()).Select(w => w.Name));
        Assert.Equal(["Administrateur", "API QuareVan"], (await general.GetUsers()).Select(u => u.Name));
    }

    [Fact]
    public async Task ListsCompanies()
    {
        using OdooServer odoo = new OdooServer();
        Assert.Equal(["QuareVan", "Domaine des Vignes"], (await odoo.Get<IOdooGeneralService>().GetPartnersCompany()).Select(p => p.Name));
    }

    [Fact]
    public async Task ReadsStoredFieldsLessTheIgnoredTypes()
    {
        using OdooServer odoo = new OdooServer();

        // Integer fields are left out; the first dictionary maps each remaining field name to its
        // type, and each later one is a matching record.
        List<Dictionary<string, object>> result = await odoo.Get<IOdooGeneralService>().GetAllFieldsByCondition<Partner>(
            [new object[] { "company_type", "=", "person" }], "integer");

        Assert.Equal(new Dictionary<string, object> { ["name"] = "char", ["company_type"] = "char" }, result[0]);
        Assert.Equal(("Jean Martin", "person"), (Assert.Single(result.Skip(1))["name"], result[1]["company_type"]));
    }

    [Fact]
    public async Task CalculatesStockPerUnit()
    {
        using OdooServer odoo = new OdooServer();

        // Product 3 in location 1 is reported per unit of measure: 2500 in unit 2, then 300 in
        // unit 1.
        IEnumerable<StockData> stock = await odoo.Get<IOdooGeneralService>().CalculateStockInLocation(3, 1);

        Assert.Equal([(2, 2500.0), (1, 300.0)], stock.Select(s => (s.UomId, s.Quantity)));
    }

    [Fact]
    public async Task ListsMovesWaitingForDelivery()
    {
        using OdooServer odoo = new OdooServer();
        // Move 3 is the only one waiting for delivery in the starting data.
        Assert.Equal(3, Assert.Single(await odoo.Get<IOdooGeneralService>().GetAllWaitingDelivery()).Id);
    }
}
