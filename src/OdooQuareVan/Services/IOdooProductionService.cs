/*
 * Declares the single production query, which reads fabrication orders.
 */
using com.evrivo.lib.OdooQuareVan.Models.Entities.Mrp;

namespace com.evrivo.lib.OdooQuareVan.Services
{
    public interface IOdooProductionService
    {
        Task<IEnumerable<FabricationOrder>> GetFabricationOrders();
    }
}
