using com.evrivo.lib.OdooQuareVan;
using com.evrivo.lib.OdooQuareVan.Dao;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;
using com.evrivo.lib.OdooQuareVan.Services;

namespace OdooQuareVan.Tests;

public class UpdateServiceTests
{
    [Fact]
    public async Task CreatesThenUpdatesAFinishedProduct()
    {
        using OdooServer odoo = new OdooServer();
        IOdooUpdateService update = odoo.Get<IOdooUpdateService>();

        int id = await update.CreateOrUpdateFinishedProduct(null, "CAPS-C-PF", 19, 2, null, 1, " tête bombée", 2, 2, 55,
            "https://sharepoint/caps-c", true, false, "étain", null, true, "BAT-9", "CAPSC");
        // The id returned by the create call is the product id, and the template is reached
        // through TemplateId.
        Product created = await odoo.Read<Product>(id);
        Assert.Equal(("CAPS-C-PF", 2, 2, 2, 2), (created.Name, created.IdTypeTete, created.ComplexeId, created.PartnerId, created.IdConicite));
        Assert.Equal((true, "product", "lot"), (created.ClientSpecific, created.Type, created.Tracking));
        // The contact list is compared as a whole, so any extra linked contact fails the test.
        Assert.Equal([2], created.LinkedContacts);
        // The default code is asserted on the template, not the product, so the last argument is
        // expected to land on the template record.
        Assert.Equal("CAPSC", (await odoo.Read<ProductTemplate>(created.TemplateId)).DefaultCode);

        // Passing the existing id must update that record and return the same id rather than
        // creating a new product.
        Assert.Equal(id, await update.CreateOrUpdateFinishedProduct(id, "CAPS-D-PF", 19, 1, 1, 1, "Tête plate", 1, null, 60,
            "", true, false, "", null, false, "BAT-10"));
        Product updated = await odoo.Read<Product>(id);
        // The partner comes back null and client-specific false, so an update writes the new
        // values over the old ones instead of keeping what was there.
        Assert.Equal(("CAPS-D-PF", 1, 1, null, false), (updated.Name, updated.IdTypeTete, updated.GaufrageId, updated.PartnerId, updated.ClientSpecific));

        // A creation the service must refuse with ArgumentException; it passes no id, so nothing
        // existing is touched.
        await Assert.ThrowsAsync<ArgumentException>(() => update.CreateOrUpdateFinishedProduct(null, "X-PF", 19, 1, null, 1, "Tête carrée", 1,
            null, 60, "", true, false, "", null, false, ""));
    }

    [Fact]
    public async Task CreatesAHalfProductInSquareMetresByDefault()
    {
        using OdooServer odoo = new OdooServer();
        IOdooUpdateService update = odoo.Get<IOdooUpdateService>();

        // No unit name is passed here, and both the sale and purchase unit come back as 2, the
        // "m²" unit.
        Product created = await odoo.Read<Product>(await update.CreateOrUpdateHalfProduct(null, "SF JUPE 50", 5, null, false, false, 50, 320, true));
        Assert.Equal(("SF JUPE 50", 5, 2, 2, 50, 320, true), (created.Name, created.CategoryId, created.UnityOfMeasureId,
            created.UnityOfMeasureBuyId, created.Step, created.LaizeSF, created.IsGenericHalfProduct));

        // The optional last argument names the unit; "km" is not a known unit, so the lookup
        // throws before anything is returned.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => update.CreateOrUpdateHalfProduct(null, "SF", 5, null, false, false, 1, 1, false, "km"));
    }

    [Fact]
    public async Task CreatesAPrintReference()
    {
        using OdooServer odoo = new OdooServer();

        // Unlike the other create methods, this one returns the Product itself, so the test checks
        // both the returned object and a fresh read by its id.
        Product created = await odoo.Get<IOdooUpdateService>().CreateOrUpdateRIM(null, "RIM 002", 8, "Unités");

        Assert.Equal(("RIM 002", 8, 1), (created.Name, created.CategoryId, created.UnityOfMeasureId));
        Assert.Equal("RIM 002", (await odoo.Read<Product>(created.Id)).Name);
    }

    [Fact]
    public async Task CreatesOrGetsAVariant()
    {
        using OdooServer odoo = new OdooServer();
        IOdooUpdateService update = odoo.Get<IOdooUpdateService>();
        IOdooGeneralService general = odoo.Get<IOdooGeneralService>();
        // A "Finition" attribute with its own "Or" value is added first, so the variant call has
        // to tell values with the same name apart by attribute.
        ProductAttribute finish = await general.Add(new ProductAttribute { Name = "Finition" });
        ProductAttributeValue finishGold = await general.Add(new ProductAttributeValue { Name = "Or", AttributeId = finish.Id });

        int gold = await update.CreateOrGetVariante(1, "Or", "Couleur");
        Product variant = await odoo.Read<Product>(gold);
        // The variant is a new product (id not 1) on template 1, the template passed in.
        Assert.NotEqual(1, gold);
        Assert.Equal(1, variant.TemplateId);
        ProductVarianteValue goldValue = await odoo.Read<ProductVarianteValue>(Assert.Single(variant.VarianteValueIds!));
        Assert.Equal("Or", goldValue.Name);
        // The variant's value must not be the "Or" under "Finition", since the call asked for "Or"
        // under "Couleur".
        Assert.NotEqual(finishGold.Id, goldValue.ValueId);

        // Asking again for the same value returns the existing variant, while a different value
        // gives a new variant on the same template.
        Assert.Equal(gold, await update.CreateOrGetVariante(1, "Or", "Couleur"));
        int silver = await update.CreateOrGetVariante(1, "Argent", "Couleur");
        Assert.NotEqual(gold, silver);
        Assert.Equal(1, (await odoo.Read<Product>(silver)).TemplateId);
    }

    [Fact]
    public async Task CreatesBillsOfMaterials()
    {
        using OdooServer odoo = new OdooServer();
        IOdooUpdateService update = odoo.Get<IOdooUpdateService>();

        Nomenclature normal = await odoo.Read<Nomenclature>(await update.CreateOrUpdateNomenclature(null, 2, "Unités", 500, false));
        // With the variant flag false the nomenclature has no variant (VarianteId 0) and keeps the
        // quantity 500 as given.
        Assert.Equal((2, 0, 500.0, 1), (normal.TemplateId, normal.VarianteId, normal.Quantity, normal.UnityOfMeasureId));

        // With the flag true, template 2 yields variant id 2; the extra arguments set the creating
        // id to 7 and the type to "phantom".
        Nomenclature phantom = await odoo.Read<Nomenclature>(await update.CreateOrUpdateNomenclature(null, 2, "m²", 1, true, 7, NomenclatureType.PHANTOM));
        Assert.Equal(("phantom", 2, 7, 2), (phantom.TypeNomenclature, phantom.VarianteId, phantom.CreateApiId, phantom.UnityOfMeasureId));

        // The service is taken before the key is changed, so the same instance sees the failed
        // login and then the retry.
        IOdooUpdateService retried = odoo.Get<IOdooUpdateService>();
        odoo.Get<OdooContext>()._config.ApiKey = "wrong-key";
        // The test relies on the context resolved here sharing its config with the services; a
        // wrong key must surface as UnauthorizedAccessException.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => retried.CreateOrUpdateNomenclature(null, 2, "Unités", 1, false));
        odoo.Get<OdooContext>()._config.ApiKey = "demo-api-key";
        // Once the key is restored the same service succeeds, so a failed login leaves no state
        // that blocks later calls.
        Assert.Equal(1, (await odoo.Read<Nomenclature>(await retried.CreateOrUpdateNomenclature(null, 2, "Unités", 1, false))).UnityOfMeasureId);
    }

    [Fact]
    public async Task CreatesABillOfMaterialsLine()
    {
        using OdooServer odoo = new OdooServer();

        int id = await odoo.Get<IOdooUpdateService>().CreateOrUpdateNomenclatureLine(null, 1, 4, "m²", 40, 300, 2.5, 2);

        NomenclatureLine line = await odoo.Read<NomenclatureLine>(id);
        // Each positional argument maps to one field: nomenclature 1, component 4, "m²" as unit 2,
        // pas 40, laize 300, quantity 2.5 and tooling 2.
        Assert.Equal((1, 4, 2, 40.0, 300.0, 2.5, 2), (line.NomenclatureId, line.ComponentId, line.UnityOfMeasureId, line.Pas, line.Laize, line.Quantity, line.OutillageId));
    }

    [Fact]
    public async Task CreatesAnOperation()
    {
        using OdooServer odoo = new OdooServer();

        int id = await odoo.Get<IOdooUpdateService>().CreateOrUpdateOperation(null, 1, "Formage", 20, 2, [1], 30, 5, 900);

        RoutingWorkcenter operation = await odoo.Read<RoutingWorkcenter>(id);
        // CalculDuree comes back "manual" though no argument sets it, while duration 30,
        // preparation 5 and cadence 900 match the arguments.
        Assert.Equal(("Formage", 20, 2, 1, 30.0, "manual", 5.0, 900), (operation.Name, operation.Sequence, operation.WorkcenterId,
            operation.NomenclatureId, operation.Duree, operation.CalculDuree, operation.TempsPreparation, operation.Cadence));
    }

    [Fact]
    public async Task CreatesAManufacturingOrderWithItsFinishedMove()
    {
        using OdooServer odoo = new OdooServer();
        // DateTime equality compares ticks only, so the planned time must round-trip with no
        // time-zone shift.
        DateTime planned = new DateTime(2026, 12, 15, 6, 0, 0);

        int id = await odoo.Get<IOdooUpdateService>().CreateOrUpdateOrderFabrication(null, 2, null, 300, "Unités", planned, 1, 1, 2);

        FabricationOrder order = await odoo.Read<FabricationOrder>(id);
        // No nomenclature is passed, so NomenclatureId reads back as 0.
        Assert.Equal((2, 0, 300.0, planned, 2), (order.ArticleId, order.NomenclatureId, order.QuantityToProduce, order.PlannedDate, order.EmplacementProductionId));
        // Creating the order must also create exactly one move tied to it as its production order:
        // the finished-product move.
        Move finished = Assert.Single(await odoo.Get<IOdooGeneralService>().GetFiltered(new OdooCondition<Move>(m => m.ProductionFabricationOrderId, OdooOperator.EQUAL, id)));
        // The finished move carries the article's name and the full quantity 300, and runs from
        // location 2, the production location passed in, to location 1.
        Assert.Equal(("CAPS-B-PF", 2, 300.0, 2, 1), (finished.Name, finished.ArticleId, finished.QuantiteAConsommer, finished.EmplacementOrigineId, finished.EmplacementDestId));
    }

    [Fact]
    public async Task CreatesAComponentMoveOfTheOrder()
    {
        using OdooServer odoo = new OdooServer();

        int id = await odoo.Get<IOdooUpdateService>().CreateOrUpdateOrderFabricationComposant(null, 2, 1, 4, 1000, "", "SF TETE 40");

        Move move = await odoo.Read<Move>(id);
        // This component move runs from location 1 to location 2, the reverse of the finished move
        // in the test above.
        Assert.Equal((1, 4, 1, 2, 1, 2, 1), (move.FabricationOrderId, move.ArticleId, move.EmplacementOrigineId, move.EmplacementDestId,
            move.ProcurementGroupId, move.BomLineId, move.UnityOfMeasureId));
    }

    [Fact]
    public async Task CreatesAWorkOrder()
    {
        using OdooServer odoo = new OdooServer();
        DateTime planned = new DateTime(2026, 12, 15, 7, 0, 0);

        int id = await odoo.Get<IOdooUpdateService>().CreateOrUpdateWorkOrder(null, 1, "Formage", 1, 20, 2, 45, planned);

        Workorder workorder = await odoo.Read<Workorder>(id);
        Assert.Equal(("Formage", 1, 2, 45.0, 1, 1, planned), (workorder.Name, workorder.FabricationOrderId, workorder.WorkcenterId,
            workorder.Duration, workorder.ArticleId, workorder.UnityOfMeasureId, workorder.PlannedDate));
    }

    [Fact]
    public async Task CreatesAMoveLineOfAMove()
    {
        using OdooServer odoo = new OdooServer();

        int id = await odoo.Get<IOdooUpdateService>().CreateOrUpdateStockMoveLine(2, null, 1, 2, null, 3, 0, 2500);

        MoveLine line = await odoo.Read<MoveLine>(id);
        // Arguments map in order to move 2, source 1, destination 2, article 3, done quantity
        // 2500, with the unit read back as 2 and owner 3.
        Assert.Equal((2, 3, 2, 1, 2, 2500.0, 3), (line.MoveId, line.ArticleId, line.UnityOfMeasureId, line.DeId, line.VersId, line.DoneQantity, line.OwnerId));
    }

    [Fact]
    public async Task GivesTheOrderGroupToItsMoves()
    {
        using OdooServer odoo = new OdooServer();
        // Seeded move 2 starts with no procurement group (0), so the change below is visible.
        Assert.Equal(0, (await odoo.Read<Move>(2)).ProcurementGroupId);

        await odoo.Get<IOdooUpdateService>().FixFabricationOrderProcurmentId(1);

        // After the call, moves 1 and 2 both carry group 1.
        Assert.Equal(1, (await odoo.Read<Move>(2)).ProcurementGroupId);
        Assert.Equal(1, (await odoo.Read<Move>(1)).ProcurementGroupId);
    }
}
