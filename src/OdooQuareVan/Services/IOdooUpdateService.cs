/*
 * Declares the asynchronous create-or-update calls for products, nomenclatures and their lines,
 * variants, operations, fabrication orders and their components, work orders and stock move lines.
 * Most methods take a nullable id first and return an int, so the int from one call can be passed
 * as an id argument to a later one, for example a nomenclature id into
 * CreateOrUpdateNomenclatureLine or CreateOrUpdateOperation.
 */
using com.evrivo.lib.OdooQuareVan.Dao;
using com.evrivo.lib.OdooQuareVan.Models.Entities.Product;
using System;
using System.Threading.Tasks;

namespace com.evrivo.lib.OdooQuareVan.Services
{
    public interface IOdooUpdateService
    {
        /// <summary>
        /// The only member that returns an OdooDataContext from the Dao namespace rather than an id
        /// or entity.
        /// </summary>
        Task<OdooDataContext> InitContext();
        /// <summary>
        /// Only defaultCode and xCreateApi have defaults; the other nullable ids, such as
        /// gaufrageId and mentionFiscaleId, must still be passed explicitly, even as null.
        /// </summary>
        Task<int> CreateOrUpdateFinishedProduct(
            int? productId,
            string name,
            int categoryId,
            int conicityId,
            int? gaufrageId,
            int centilisationId,
            string head,
            int cuttingId,
            int? customerId,
            int height,
            string sharePoint,
            bool saleOk,
            bool purchaseOk,
            string complex,
            int? mentionFiscaleId,
            bool crd,
            string BATNumber,
            string defaultCode = null,
            int? xCreateApi = null);

        Task<int> CreateOrUpdateHalfProduct(
            int? productId,
            string name,
            int categoryId,
            int? customerId,
            bool saleOk,
            bool purchaseOk,
            int step,
            int laize,
            bool isGeneric,
            string unity = null,
            string defaultCode = null);

        /// <summary>
        /// Unlike the other product calls, this returns the Product entity rather than an int, and
        /// unity has no default.
        /// </summary>
        Task<Product> CreateOrUpdateRIM(
            int? productId,
            string name,
            int categoryId,
            string unity);

        /// <summary>
        /// When the caller omits type, it defaults to NomenclatureType.NORMAL.
        /// </summary>
        Task<int> CreateOrUpdateNomenclature(
            int? nomenclatureId,
            int productId,
            string unit,
            double quantity,
            bool isVariante,
            int? xCreateApi = null,
            NomenclatureType type = NomenclatureType.NORMAL);

        Task<int> CreateOrUpdateNomenclatureLine(
            int? nomenclatureLineId,
            int nomenclatureId,
            int componentId,
            string unit,
            double step,
            double width,
            double quantity,
            int? toolId);

        /// <summary>
        /// The only create call here with no nullable id parameter.
        /// </summary>
        Task<int> CreateOrGetVariante(
            int productId,
            string variantValue,
            string caracteristicName);

        /// <summary>
        /// Takes tools as an array, whereas CreateOrUpdateNomenclatureLine takes one nullable
        /// toolId.
        /// </summary>
        Task<int> CreateOrUpdateOperation(
            int? operationId,
            int nomenclatureId,
            string name,
            int seq,
            int workcenterId,
            int[] toolIds,
            double defaultDuration,
            double preparationDuration,
            int cadence);

        /// <summary>
        /// The three location ids, the order-line id and xCreateApi all default to null, so they
        /// can be left out.
        /// </summary>
        Task<int> CreateOrUpdateOrderFabrication(
            int? fabricationOrderId,
            int productId,
            int? nomenclatureId,
            double qty,
            string unity,
            DateTime planned,
            int? composantLocationId = null,
            int? finishedProductsLocationId = null,
            int? productionLocationId = null,
            int? ligneDeBonsDeCommandeId = null,
            int? xCreateApi = null);

        Task<int> CreateOrUpdateOrderFabricationComposant(
            int? fabricationOrderComposantId,
            int? nomenclatureLineId,
            int fabricationOrderId,
            int productId,
            double qty,
            string unity,
            string name,
            int? warehouseId = null);

        /// <summary>
        /// Here planned is nullable, whereas CreateOrUpdateOrderFabrication requires it.
        /// </summary>
        Task<int> CreateOrUpdateWorkOrder(
            int? workOrderId,
            int fabricationOrderId,
            string name,
            int productId,
            int seq,
            int workcenterId,
            double defaultDuration,
            DateTime? planned,
            string unity = "");

        /// <summary>
        /// The required stockMoveId comes before the nullable moveLineId, unlike the other calls,
        /// which put their own nullable id first.
        /// </summary>
        Task<int> CreateOrUpdateStockMoveLine(
            int stockMoveId,
            int? moveLineId,
            int fromLocationId,
            int toLocationId,
            int? groupId,
            int? ownerId,
            double reservedQuantity,
            double consumedQuantity);

        /// <summary>
        /// Returns a bare Task, so the caller gets no id back.
        /// </summary>
        Task FixFabricationOrderProcurmentId(int fabricationOrderId);
    }
}
