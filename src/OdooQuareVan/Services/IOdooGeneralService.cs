/*
 * Declares the generic Odoo operations, each typed by an entity class. These cover adding, with an
 * optional list of property names that limits the written fields, and deleting by id. Reads cover
 * all records, pages, typed conditions, raw domain arrays, a specification with inclusions, and a
 * single id, where the nullable result stands for a missing record. The interface also declares
 * fixed queries for locations, picking types, tools, workcenters, companies, users, moves waiting
 * for delivery and stock per unit in a location, plus a dump of fields and rows filtered by domain
 * that skips the listed field types.
 */
using com.evrivo.lib.OdooQuareVan.Dao;
using com.evrivo.lib.OdooQuareVan.Models.Entities;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Res;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;

namespace com.evrivo.lib.OdooQuareVan.Services
{
    public interface IOdooGeneralService
    {
        Task<T> Add<T>(T element) where T : IOdooEntity, new();
        Task<T> Add<T>(T element, string[] insertedFields) where T : IOdooEntity, new();
        Task DeleteById<T>(int id) where T : IOdooEntity, new();
        Task<IEnumerable<T>> GetAll<T>(int? take, int? skip = null) where T : IOdooEntity, new();
        IAsyncEnumerable<T> GetAllPaginated<T>(int pagesize = 10000) where T : IOdooEntity, new();
        Task<IEnumerable<T>> GetFiltered<T>(params OdooCondition<T>[] conditions) where T : IOdooEntity, new();
        Task<IEnumerable<T>> GetBySpecification<T>(OdooSpecification<T> specification) where T : IOdooEntity, new();
        Task<T?> GetById<T>(int id) where T : IOdooEntity, new();
        Task<IEnumerable<Product>> GetProductsByCategoryIds(IEnumerable<int> categoryIds, params string[] includeStrings);
        Task<IEnumerable<Location>> GetLocations();
        Task<IEnumerable<PickingType>> GetPickingTypes();
        Task<IEnumerable<MaintenanceEquipment>> GetTools();
        Task<IEnumerable<Workcenter>> GetWorkCenters();
        Task<IEnumerable<Partner>> GetPartnersCompany();
        Task<IEnumerable<T>> GetByCondition<T>(object[] conditions) where T : IOdooEntity, new();
        Task<List<Dictionary<string, object>>> GetAllFieldsByCondition<T>(object[] conditions, params string[] IgnoredTypes) where T : IOdooEntity, new();
        Task<IEnumerable<StockData>> CalculateStockInLocation(int productId, int locationId);
        Task<IEnumerable<User>> GetUsers();
        Task<IEnumerable<Move>> GetAllWaitingDelivery();
    }
}
