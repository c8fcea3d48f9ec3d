/*
 * Declares the catalog operations over Odoo. They read products and bills of materials, pick
 * product subsets by category or by a missing bill, add products, bills, fabrication orders and
 * workcenter productivity entries, and reload the reference data. The tests show that
 * category-name lookups answer from data loaded earlier, so records added afterwards appear only
 * once InitDataContext has run. They also show that two calls started together on a new service
 * both complete with the expected results.
 */
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;

namespace com.evrivo.lib.OdooQuareVan.Services
{
    public interface IOdooCatalogService
    {
        Task<IEnumerable<Product>> GetAllProducts();
        Task<IEnumerable<Nomenclature>> GetNomenclatures();
        Task<IEnumerable<Product>> GetFinishedProducts();
        Task<IEnumerable<Product>> GetProductsWithoutBom();
        Task<Product> AddProduct(Product product);
        Task<Nomenclature> AddNomenclature(Nomenclature nomenclature);
        Task<FabricationOrder> AddFabricationOrder(FabricationOrder fabrication);
        Task<WorkcenterProductivity> AddSuivisHoraire(WorkcenterProductivity workcenterProductivity);
        Task<IEnumerable<Product>> GetProductsByCategoryId(int categoryId);
        Task<IEnumerable<Product>> GetProductsByCategoryNames(params string[] categoryNames);
        Task<IEnumerable<Product>> GetFinishedProductsWithoutNomenclature();
        Task<IEnumerable<Product>> GetSkirtComplexProducts();
        Task<IEnumerable<Product>> GetHeadComplexProducts();
        Task<IEnumerable<Product>> GetSkirtSemiFinishedProducts();
        Task<IEnumerable<Product>> GetHeadSemiFinishedProducts();
        Task<IEnumerable<Product>> GetFilmMACProducts();
        Task<IEnumerable<Product>> GetRIMProducts();
        Task<IEnumerable<Product>> GetTeintesProducts();
        Task<IEnumerable<Product>> GetTimbreFiscalProducts();
        Task<IEnumerable<Product>> GetOutillageHELIOProducts();
        Task<IEnumerable<Product>> GetOutillageFormageProducts();
        Task InitDataContext();
    }
}
