/*
 * Wraps an Odoo data-access object to expose general queries. Simple reads and writes go straight
 * through one shared GenericOdooEntityDao. Calls that need related records build their own DAO
 * bound to an OdooDataContext. One such context is filled lazily by InitContext with studio
 * entities, and later product-by-category queries reuse it for the life of the service. Other
 * methods build raw condition arrays, page through results, or combine two move-line queries into
 * stock totals per unit of measure.
 */
using com.evrivo.lib.OdooQuareVan.Dao;
using com.evrivo.lib.OdooQuareVan.Models.Entities;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Miscellaneous;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Res;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Stock;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Studio;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace com.evrivo.lib.OdooQuareVan.Services.Implementation
{
    internal class OdooGeneralService : IOdooGeneralService
    {
        private readonly OdooContext                                    _odooContext;
        private readonly GenericOdooEntityDao                           _dao;
        /// <summary>
        /// Filled on the first InitContext call and returned as-is afterwards, so the records
        /// loaded into it are never refreshed while this service lives.
        /// </summary>
        private OdooDataContext?                                        _dataContext = null;
        private ConcurrentDictionary<Type, bool>                        _contextInitialized = new ConcurrentDictionary<Type, bool>();

        public OdooGeneralService(OdooContext odooContext)
        {
            _odooContext = odooContext;
            // This DAO has no Context assigned; methods that need a shared cache create another
            // DAO instead of reusing this one.
            _dao = new GenericOdooEntityDao(odooContext._config);
        }

        private async Task<OdooDataContext>    InitContext()
        {
            if (_dataContext != null)
                return _dataContext;

            OdooDataContext dataContext = new OdooDataContext();
            IOdooEntityDao  dao = new GenericOdooEntityDao(_odooContext._config);
            dao.Context = dataContext;

            // The returned collections are discarded. These calls only serve to load records into
            // dataContext through dao.Context.
            await dao.GetAll<StudioHead>();
            await dao.GetAll<StudioHead>();
            await dao.GetAll<StudioDecoupe>();
            await dao.GetAll<StudioComplexe>();

            // The context is cached only after every load has finished. If a load throws,
            // _dataContext stays null and the next call starts over.
            return _dataContext = dataContext;
        }

        public async Task<T>    Add<T>(T element) where T : IOdooEntity, new()
        {
            return await _dao.Add<T>(element);
        }

        public async Task<T>    Add<T>(T element, string[] insertedFields) where T : IOdooEntity, new()
        {
            return await _dao.Add<T>(element, insertedFields);
        }

        public async Task   DeleteById<T>(int id) where T : IOdooEntity, new()
        {
            await _dao.Delete<T>(id);
        }

        public async Task<IEnumerable<T>>   GetAll<T>(int? take, int? skip = null) where T : IOdooEntity, new()
        {
            return await _dao.GetAll<T>(take, skip);
        }

        public async IAsyncEnumerable<T>    GetAllPaginated<T>(int pagesize = 10000) where T : IOdooEntity, new()
        {
            // The running count is used as the skip value, so each request starts after the
            // records already yielded. With pagesize 10000 and 20003 records, pages of 10000,
            // 10000 and 3 are fetched, and the short page ends the loop. With exactly 20000
            // records, a third request returns nothing and ends it.
            int currentCounter = 0;
            int loopCount = 0;

            do
            {
                // ToArray fixes the page, so Count and the foreach below do not each enumerate the
                // DAO result.
                IEnumerable<T>  page = (await this.GetAll<T>(pagesize, currentCounter)).ToArray();

                loopCount = page.Count();
                currentCounter += loopCount;

                foreach (T value in page)
                    yield return value;
            }
            while (loopCount >= pagesize);
        }

        public async Task<IEnumerable<T>>   GetFiltered<T>(params OdooCondition<T>[] conditions) where T : IOdooEntity, new()
        {
            return await _dao.GetByCondition<T>(conditions);
        }

        public async Task<IEnumerable<T>>   GetBySpecification<T>(OdooSpecification<T> specification) where T : IOdooEntity, new()
        {
            // A fresh DAO is built so the specification's context, cache flag and includes are not
            // set on the shared _dao.
            GenericOdooEntityDao    dao = new GenericOdooEntityDao(_odooContext._config);
            dao.Context = specification.Context;
            dao.CacheOnly = specification.IncludeOnlyFromContext;

            // This writes CacheOnly onto the include objects the specification holds, so they keep
            // the flag after the call returns.
            foreach (OdooDataInclude include in specification.Includes)
            {
                include.CacheOnly = specification.IncludeOnlyFromContext;
            }
            dao.Includes = specification.Includes;

            return await dao.GetByCondition<T>(specification.Take, specification.Skip, specification.Conditions.ToArray());
        }

        public async Task<T?>   GetById<T>(int id) where T : IOdooEntity, new()
        {
            return await _dao.GetById<T>(id);
        }

        public async Task<IEnumerable<Product>> GetProductsByCategoryIds(IEnumerable<int> categoryIds, params string[] includeStrings)
        {
            IOdooEntityDao dao = new GenericOdooEntityDao(_odooContext._config);
            // Shares the context filled by InitContext; that context is loaded on the first call
            // only.
            dao.Context = await InitContext();
            dao.Includes = OdooDataInclude.Build<Product>(includeStrings);

            return await dao.GetByCondition<Product>(new OdooCondition<Product>(p => p.CategoryId, OdooOperator.IN, categoryIds.ToArray()));
        }

        public async Task<IEnumerable<Location>>    GetLocations()
        {
            return await _dao.GetAll<Location>();
        }

        public async Task<IEnumerable<PickingType>> GetPickingTypes()
        {
            return await _dao.GetAll<PickingType>();
        }

        public async Task<IEnumerable<MaintenanceEquipment>>    GetTools()
        {
            return await _dao.GetAll<MaintenanceEquipment>();
        }

        public async Task<IEnumerable<Workcenter>>  GetWorkCenters()
        {
            return await _dao.GetAll<Workcenter>();
        }

        public async Task<IEnumerable<Partner>> GetPartnersCompany()
        {
            // Rows from the server-side filter are checked again in memory for CompanyType
            // "company" and copied into a list.
            return (await GetFiltered<Partner>(new OdooCondition<Partner>(p => p.CompanyType, OdooOperator.EQUAL, "company"))).Where(c => c.CompanyType == "company").ToList();
        }

        public async Task<IEnumerable<T>>   GetByCondition<T>(object[] conditions) where T : IOdooEntity, new()
        {
            return await _dao.GetRequest<T>(conditions);
        }

        public async Task<List<Dictionary<string, object>>> GetAllFieldsByCondition<T>(object[] conditions, params string[] IgnoredTypes) where T : IOdooEntity, new()
        {
            return await _dao.GetAllFieldsByCondition<T>(conditions, IgnoredTypes);
        }

        public async Task<IEnumerable<StockData>>   CalculateStockInLocation(int productId, int locationId)
        {
            // Lines whose VersId is the location add to the stock, and lines whose DeId is the
            // location are subtracted below. Both queries count only move lines in state "done".
            IEnumerable<MoveLine> inputs = await GetByCondition<MoveLine>(
                [
                    new OdooCondition<MoveLine>(q => q.Status, OdooOperator.EQUAL, "done").ToXmlRpcCondition(),
                    new OdooCondition<MoveLine>(q => q.ArticleId, OdooOperator.EQUAL, productId).ToXmlRpcCondition(),
                    new OdooCondition<MoveLine>(q => q.VersId, OdooOperator.EQUAL, locationId).ToXmlRpcCondition(),
                ]);

            IEnumerable<MoveLine> outputs = await GetByCondition<MoveLine>(
                [
                    new OdooCondition<MoveLine>(q => q.Status, OdooOperator.EQUAL, "done").ToXmlRpcCondition(),
                    new OdooCondition<MoveLine>(q => q.ArticleId, OdooOperator.EQUAL, productId).ToXmlRpcCondition(),
                    new OdooCondition<MoveLine>(q => q.DeId, OdooOperator.EQUAL, locationId).ToXmlRpcCondition(),
                ]);

            // Quantities are summed per unit of measure with no conversion between units. Example:
            // inputs of 5 and 3 in unit 1, plus outputs of 2 in unit 1 and 4 in unit 2, give 6 for
            // unit 1 and -4 for unit 2.
            Dictionary<int, double> qtyByUom = new Dictionary<int, double>();

            foreach (IGrouping<int, MoveLine> group in inputs.GroupBy((e) => e.UnityOfMeasureId))
            {
                // TryAdd seeds a unit the first time it appears, so the update below never reads a
                // missing key.
                qtyByUom.TryAdd(group.Key, 0);
                qtyByUom[group.Key] = qtyByUom[group.Key] + group.Sum((e) => e.DoneQantity);
            }

            foreach (IGrouping<int, MoveLine> group in outputs.GroupBy((e) => e.UnityOfMeasureId))
            {
                qtyByUom.TryAdd(group.Key, 0);
                qtyByUom[group.Key] = qtyByUom[group.Key] - group.Sum((e) => e.DoneQantity);
            }

            // Produces one StockData per unit present in either query; with no done lines the
            // result is empty. The Select is lazy and reads qtyByUom only when enumerated.
            return qtyByUom.Keys.Select(uomId => new StockData { ProductId = productId, LocationId = locationId, UomId = uomId, Quantity = qtyByUom[uomId]});
        }


        public Task<IEnumerable<User>>  GetUsers()
        {
            return _dao.GetAll<User>();
        }

        public async Task<IEnumerable<Move>> GetAllWaitingDelivery()
        {
            // This is an Odoo domain in prefix notation. The two "&" join the product filter, the
            // destination filter and the whole OR group, and the four "|" join the five state
            // terms. ilike is a case-insensitive substring match.
            object[]    conditions =
            [
                "&",
                "&",
                new string[] { "product_id", "ilike", "PF" },
                new string[] { "location_dest_id", "ilike", "cus"},
                "|",
                "|",
                "|",
                "|",
                new string[] { "state", "=", "draft" },
                new string[] { "state", "=", "waiting" },
                new string[] { "state", "=", "confirmed" },
                new string[] { "state", "=", "partially_available" },
                new string[] { "state", "=", "assigned" },
            ];
            return await _dao.GetRequest<Move>(conditions);
        }
    }
}
