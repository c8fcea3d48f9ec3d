/*
 * Reads and creates catalog records (products, bills of materials, fabrication orders, time
 * tracking) through GenericOdooEntityDao, with each method building its own DAO from the shared
 * config. Product queries share one lazily built OdooDataContext, which InitContext fills with
 * product categories and studio entities before any product is fetched. Every Add method clears
 * that context, so the next product query rebuilds it, and with it the category list.
 * GetNomenclatures uses its own fresh context instead. The many category helpers all go through
 * GetProductsByCategoryNames, which resolves names to ids from the cached categories.
 */
using com.evrivo.lib.OdooQuareVan.Dao;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Studio;

namespace com.evrivo.lib.OdooQuareVan.Services.Implementation;

internal class OdooCatalogService(OdooContext odooContext) : IOdooCatalogService
{
    private readonly OdooContext _odooContext = odooContext;
    /// <summary>
    /// Filled only by InitContext and read by GetProductsByCategoryNames; it starts empty, so a
    /// name lookup made before the first InitContext finds no ids.
    /// </summary>
    private IEnumerable<ProductCategory> _productCategories = [];
    /// <summary>
    /// Shared by the product queries; null means it must be rebuilt on next use.
    /// </summary>
    private OdooDataContext _dataContext;

    /// <summary>
    /// The field is assigned only after every load completes, so if a fetch throws, it stays null
    /// and the next call retries from scratch rather than reusing a half-filled context.
    /// </summary>
    private async Task<OdooDataContext> InitContext()
    {
        if (_dataContext != null)
            return _dataContext;

        OdooDataContext dataContext = new OdooDataContext();
        IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = dataContext
        };

        _productCategories = await dao.GetAll<ProductCategory>();
        await dao.GetAll<StudioHead>();
        await dao.GetAll<StudioHead>();
        await dao.GetAll<StudioComplexe>();
        await dao.GetAll<StudioDecoupe>();
        return _dataContext = dataContext;
    }

    public async Task<IEnumerable<Product>> GetAllProducts()
    {
        // The collection expression copies the built includes into a list that AddRange can extend
        // below.
        IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext(),
            Includes = [.. OdooDataInclude.Build<Product>(
                p => p.ProductCategory,
                p => p.Template.Variantes,
                p => p.VarianteValues,
                p => p.Nomenclatures)]
        };

        // The nested path is given as a string so the bills' lines come along with each product's
        // bills.
        dao.Includes.AddRange(OdooDataInclude.Build<Product>(
                "Nomenclatures.BomLines"));

        return await dao.GetAll<Product>();

    }

    /// <summary>
    /// Works in a private context: template, unit, line, routing and by-product records are fetched
    /// first, then the bills are read with includes for those relations.
    /// </summary>
    public async Task<IEnumerable<Nomenclature>> GetNomenclatures()
    {
        IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config);
        dao.Context = new OdooDataContext();

        await dao.GetAll<ProductTemplate>();
        await dao.GetAll<UnityOfMeasure>();
        await dao.GetAll<NomenclatureLine>();
        await dao.GetAll<RoutingWorkcenter>();
        await dao.GetAll<ByProduct>();

        dao.Includes = OdooDataInclude.Build<Nomenclature>(
            n => n.Template,
            n => n.UnityOfMeasure,
            n => n.BomLines,
            n => n.RoutingWorkcenters,
            n => n.ByProducts);

        return await dao.GetAll<Nomenclature>();
    }

    public async Task<IEnumerable<Product>> GetFinishedProducts()
    {
        IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext(),
            Includes = [.. OdooDataInclude.Build<Product>(
                p => p.ProductCategory,
                p => p.Template.Variantes,
                p => p.VarianteValues,
                p => p.Nomenclatures)]
        };

        // The pattern puts a % wildcard before "-PF", so a name such as "X12-PF" fits it while
        // "X12-PF2" does not.
        OdooCondition<Product>[] filter =
           [new OdooCondition<Product>(p => p.Name, OdooOperator.LIKE, "%-PF")];

        return await dao.GetByCondition(filter);
    }

    public async Task<IEnumerable<Product>> GetProductsWithoutBom()
    {
        IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext(),
            Includes = [.. OdooDataInclude.Build<Product>(
                p => p.ProductCategory,
                p => p.Template.Variantes,
                p => p.VarianteValues,
                p => p.Nomenclatures)]
        };

        // Products are matched by comparing their bill id list to false, which is how this filter
        // selects products that have no bill.
        OdooCondition<Product>[] filter =
           [new OdooCondition<Product>(p => p.NomenclatureIds, OdooOperator.EQUAL, false)];

        return await dao.GetByCondition(filter);
    }

    public async Task<Product> AddProduct(Product product)
    {
        // No Context is set on this DAO, so the shared context is not involved in the write; it is
        // only dropped afterwards.
        Product dbProduct = await new GenericOdooEntityDao(_odooContext._config).Add(product);
        this._dataContext = null;
        return dbProduct;
    }

    public async Task<Nomenclature> AddNomenclature(Nomenclature nomenclature)
    {
        // The header is added first because its returned Id is needed as NomenclatureId on every
        // line.
        IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config);
        Nomenclature dbNomenclature = await dao.Add(nomenclature);

        List<NomenclatureLine> lines = [];
        // Lines are added one at a time in input order; if one fails, the header and earlier lines
        // stay created, the exception propagates and the context is not cleared. A null BomLines
        // throws here after the header already exists.
        foreach (var nomenclatureLine in nomenclature.BomLines)
        {
            nomenclatureLine.NomenclatureId = dbNomenclature.Id;
            NomenclatureLine dbLine = await dao.Add(nomenclatureLine);
            lines.Add(dbLine);
        }

        // The caller gets back the stored lines, not the ones it passed in.
        dbNomenclature.BomLines = [.. lines];

        this._dataContext = null;
        return dbNomenclature;
    }

    public async Task<FabricationOrder> AddFabricationOrder(FabricationOrder fabrication)
    {
        FabricationOrder result = await new GenericOdooEntityDao(_odooContext._config).Add(fabrication);
        this._dataContext = null;
        return result;
    }

    public async Task<WorkcenterProductivity> AddSuivisHoraire(WorkcenterProductivity workcenterProductivity)
    {
        WorkcenterProductivity result = await new GenericOdooEntityDao(_odooContext._config).Add(workcenterProductivity);
        this._dataContext = null;
        return result;
    }

    public async Task<IEnumerable<Product>> GetProductsByCategoryId(int categoryId)
    {
        IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext(),
            Includes = [.. OdooDataInclude.Build<Product>(
                p => p.ProductCategory,
                p => p.Template.Variantes,
                p => p.VarianteValues,
                p => p.Nomenclatures)]
        };

        // Selects by exact category id, for example 12 matches only products whose CategoryId is
        // 12, not those in child categories.
        OdooCondition<Product>[] filter =
            [new OdooCondition<Product>(p => p.CategoryId, OdooOperator.EQUAL, categoryId)];

        return await dao.GetByCondition(filter);
    }

    public async Task<IEnumerable<Product>> GetProductsByCategoryNames(params string[] categoryNames)
    {
        // Context must be awaited here, in the initializer, before categoriesIds is computed,
        // since InitContext is what fills _productCategories.
        IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext(),
            Includes = [.. OdooDataInclude.Build<Product>(
                p => p.ProductCategory,
                p => p.Template,
                p => p.VarianteValues)]
        };

        // Names are compared exactly and case-sensitively; names with no category are dropped. For
        // example, "Teintes" matching a category with Id 7 and "Unknown" matching none gives [7].
        int[] categoriesIds = _productCategories
            .Where(c => categoryNames.Contains(c.Name))
            .Select(c => c.Id)
            .ToArray();

        OdooCondition<Product>[] filter =
            [new OdooCondition<Product>(p => p.CategoryId, OdooOperator.IN, categoriesIds)];

        return await dao.GetByCondition(filter);
    }

    public async Task<IEnumerable<Product>> GetFinishedProductsWithoutNomenclature()
    {
        IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config)
        {
            Context = await InitContext(),
            Includes = [.. OdooDataInclude.Build<Product>(
            p => p.ProductCategory,
                    p => p.Template.Variantes,
            p => p.VarianteValues,
            p => p.Nomenclatures,
            p => p.Conicite,
            p => p.TypeTete,
            p => p.Decoupe)]
        };

        // Both conditions are passed together, the missing-bill test and the -PF name pattern.
        OdooCondition<Product>[] filter =
           [new OdooCondition<Product>(p => p.NomenclatureIds, OdooOperator.EQUAL, false),
          new OdooCondition<Product>(p => p.Name, OdooOperator.LIKE, "%-PF")];

        return await dao.GetByCondition(filter);
    }

    public async Task<IEnumerable<Product>> GetSkirtComplexProducts()
    {
        // Three category names, so products from any of the three categories come back in one
        // query.
        return await GetProductsByCategoryNames(
            "Complexe", "Complexe BIO", "Complexe standard");
    }

    public async Task<IEnumerable<Product>> GetHeadComplexProducts()
    {
        return await GetProductsByCategoryNames("MP Tête");
    }

    public async Task<IEnumerable<Product>> GetSkirtSemiFinishedProducts()
    {
        return await GetProductsByCategoryNames("Semi fini de jupe");
    }

    public async Task<IEnumerable<Product>> GetHeadSemiFinishedProducts()
    {
        return await GetProductsByCategoryNames("Semi fini de tête");
    }

    public async Task<IEnumerable<Product>> GetFilmMACProducts()
    {
        return await GetProductsByCategoryNames("Film MAC");
    }

    public async Task<IEnumerable<Product>> GetRIMProducts()
    {
        return await GetProductsByCategoryNames("Reference d'impression");
    }

    public async Task<IEnumerable<Product>> GetTeintesProducts()
    {
        return await GetProductsByCategoryNames("Teintes");
    }

    public async Task<IEnumerable<Product>> GetTimbreFiscalProducts()
    {
        return await GetProductsByCategoryNames("Timbres");
    }

    public async Task<IEnumerable<Product>> GetOutillageHELIOProducts()
    {
        // Tooling results span two categories.
        return await GetProductsByCategoryNames("Outillage HELIO", "Cylindre");
    }

    public async Task<IEnumerable<Product>> GetOutillageFormageProducts()
    {
        return await GetProductsByCategoryNames(
            "Outillage Formage",
            "Poinçon Matrice Tête",
            "Poinçon Matrice Jupe",
            "Mandrins",
            "MAC",
            "Formage manuel"
        );
    }

    /// <summary>
    /// Forces a reload even if a context exists, so data changed elsewhere becomes visible.
    /// </summary>
    public async Task InitDataContext()
    {
        _dataContext = null;
        await InitContext();
    }

    /// <summary>
    /// Equality is by Id only; two nulls are equal and a null hashes to 0.
    /// </summary>
    private class ProductComparer : IEqualityComparer<Product>
    {
        public bool Equals(Product x, Product y)
        {
            return x?.Id == y?.Id;
        }

        public int GetHashCode(Product obj)
        {
            return obj?.Id.GetHashCode() ?? 0;
        }
    }
}
