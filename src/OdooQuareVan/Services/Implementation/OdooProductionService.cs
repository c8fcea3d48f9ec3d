/*
 * Loads manufacturing orders together with their related records. It first fills a new data
 * context with each related entity type, then queries the orders with every include limited to
 * that cached data.
 */
using com.evrivo.lib.OdooQuareVan.Dao;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.evrivo.lib.OdooQuareVan.Services.Implementation
{
    /// <summary>
    /// Service contenant les méthodes utile au travail sur odoo et les mrp
    /// </summary>
    internal class OdooProductionService : IOdooProductionService
    {
        // OdooContext
        private readonly OdooContext _odooContext;

        public OdooProductionService(OdooContext odooContext)
        {
            this._odooContext = odooContext;
        }

        public async Task<IEnumerable<FabricationOrder>> GetFabricationOrders()
        {
            // A new context is created on each call, so every call refetches all prefetched types
            // and nothing is shared between calls.
            IOdooEntityDao  dao = new GenericOdooEntityDao(_odooContext._config);
            dao.Context = new OdooDataContext();

            // Prefetch des données n'ayant pas dépendance
            await dao.GetAll<Models.Entities.Product.Product>();
            await dao.GetAll<Nomenclature>();
            await dao.GetAll<Models.Entities.Miscellaneous.UnityOfMeasure>();
            await dao.GetAll<Models.Entities.Miscellaneous.Company>();
            await dao.GetAll<Models.Entities.Stock.Location>();
            await dao.GetAll<Models.Entities.Stock.PickingType>();
            await dao.GetAll<Models.Entities.Stock.Move>();
            await dao.GetAll<Models.Entities.Stock.MoveLine>();
            await dao.GetAll<Workorder>();

            // Préparation de la requête
            dao.Includes = OdooDataInclude.Build<FabricationOrder>(
                a => a.Article.Nomenclatures,
                a => a.Nomenclature,
                a => a.UnityOfMeasure,
                a => a.Company,
                a => a.EmplacementProduction,
                a => a.EmplacementComposant,
                a => a.TypeOperation,
                a => a.Components,
                a => a.FinishedProducts,
                a => a.Workorders
            );
            // With CacheOnly set on every include, the related records are expected to come from
            // the context filled above. The prefetch must therefore run first and cover each
            // included type.
            foreach (OdooDataInclude include in dao.Includes)
                include.CacheOnly = true;

            return await dao.GetAll<FabricationOrder>();
        }
    }
}
