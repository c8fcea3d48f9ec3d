/*
 * Checks, without a server, how a search_read row is read, how an entity is written back, how
 * conditions become domain terms, and how include trees are built from expressions or dotted
 * paths.
 */
using com.evrivo.lib.OdooQuareVan.Dao;
using com.evrivo.lib.OdooQuareVan.Helpers;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using com.evrivo.lib.OdooQuareVan.Models.Exceptions;
using Horizon.XmlRpc.Core;

namespace OdooQuareVan.Tests;

public class MappingTests
{
    [Fact]
    public void ReadsSearchReadRow()
    {
        // In the row, false marks an empty value, a pair is a many-to-one id and name, and a plain
        // list holds one-to-many ids.
        XmlRpcStruct row = new XmlRpcStruct
        {
            { "id", 4 }, { "name", false }, { "product_id", new object[] { 9, "CAPS-PF" } }, { "product_qty", 5 },
            { "date_planned_start", "2026-12-01 08:30:00" }, { "location_src_id", false }, { "move_raw_ids", new object[] { 3, 5 } }
        };

        FabricationOrder order = OdooEntityHelper.FromXmlRpcStructArray<FabricationOrder>([row]).Single();

        // false gives null for a string and 0 for an id, the pair yields its id, the integer
        // quantity becomes a double and the date text is parsed.
        Assert.Equal(4, order.Id);
        Assert.Null(order.Name);
        Assert.Equal(9, order.ArticleId);
        Assert.Equal(5.0, order.QuantityToProduce);
        Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0), order.PlannedDate);
        Assert.Equal(0, order.EmplacementComposantId);
        Assert.Equal([3, 5], order.ComponentIds);

        // A number given for the text field name must throw, and the message names both the field
        // and the property.
        row["name"] = 12;
        OdooColumnCastException error = Assert.Throws<OdooColumnCastException>(() => OdooEntityHelper.FromXmlRpcStructArray<FabricationOrder>([row]));
        Assert.Contains("name", error.Message);
        Assert.Contains(nameof(FabricationOrder.Name), error.Message);
    }

    [Fact]
    public void WritesNamedOrNonNullFields()
    {
        Product product = new Product { Id = 3, Name = "CAPS-PF", PartnerId = null, LinkedContacts = [7] };

        // Only the three named fields are written: a null id becomes false and the id list an int
        // array.
        XmlRpcStruct named = product.ToXmlRpcStruct(false, nameof(Product.Name), nameof(Product.PartnerId), nameof(Product.LinkedContacts));
        Assert.Equal(3, named.Count);
        Assert.Equal("CAPS-PF", named["name"]);
        Assert.Equal(false, named["x_studio_client_id"]);
        Assert.Equal(new[] { 7 }, named["x_studio_contact_ids"]);

        // Without names, the unset quantity is still written as 0.0 and the date as text, while id
        // and move_raw_ids are left out.
        XmlRpcStruct all = new FabricationOrder { Id = 2, Name = "MO", PlannedDate = new DateTime(2026, 12, 1, 8, 0, 0) }.ToXmlRpcStruct(false);
        Assert.Equal("2026-12-01 08:00:00", all["date_planned_start"]);
        Assert.Equal(0.0, all["product_qty"]);
        Assert.False(all.ContainsKey("id"));
        Assert.False(all.ContainsKey("move_raw_ids"));
    }

    [Fact]
    public void ConditionNamesTheOdooField()
    {
        // A term is field, operator text, value; when the value is given first, the output keeps
        // that reversed order.
        Assert.Equal(["categ_id", "in", new[] { 1, 2 }], new OdooCondition<Product>(p => p.CategoryId, OdooOperator.IN, new[] { 1, 2 }).ToXmlRpcCondition());
        Assert.Equal(["CAPS", "like", "name"], new OdooCondition<Product>("CAPS", OdooOperator.LIKE, p => p.Name).ToXmlRpcCondition());
        // Selecting the Template navigation property is refused with ArgumentException when the
        // condition is built.
        Assert.Throws<ArgumentException>(() => new OdooCondition<Product>(p => p.Template, OdooOperator.EQUAL, 1));
    }

    [Fact]
    public void BuildsIncludeTrees()
    {
        List<OdooDataInclude> fromExpressions = OdooDataInclude.Build<Product>(p => p.Template.Variantes, p => p.Nomenclatures);
        Assert.Equal(["Template", "Nomenclatures"], fromExpressions.Select(i => i.PropertyName));
        Assert.Equal("Variantes", Assert.Single(fromExpressions[0].SubInclusions!).PropertyName);

        // Paths sharing a first segment merge under one root with both children.
        OdooDataInclude fromStrings = Assert.Single(OdooDataInclude.Build<Product>("Nomenclatures.BomLines", "Nomenclatures.RoutingWorkcenters"));
        Assert.Equal("Nomenclatures", fromStrings.PropertyName);
        Assert.Equal(["BomLines", "RoutingWorkcenters"], fromStrings.SubInclusions!.Select(i => i.PropertyName));
    }
}
