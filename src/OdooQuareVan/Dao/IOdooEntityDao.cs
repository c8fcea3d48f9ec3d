/*
 * Internal data-access contract for Odoo models: read all with optional paging, read by id or by
 * conditions, and add an element limited to named fields, with a shared data context and
 * inclusions.
 */
using com.evrivo.lib.OdooQuareVan.Models.Entities;

namespace com.evrivo.lib.OdooQuareVan.Dao
{
    internal interface IOdooEntityDao
    {
        OdooDataContext Context { get; set; }

        List<OdooDataInclude>? Includes { get; set; }

        Task<IEnumerable<T>> GetAll<T>(int? take = null, int? skip = null) where T : IOdooEntity, new();

        Task<T> GetById<T>(int id) where T : IOdooEntity, new();

        Task<IEnumerable<T>> GetByCondition<T>(params OdooCondition<T>[] conditions) where T : IOdooEntity, new();

        Task<T> Add<T>(T element, params string[] insertedFields) where T : IOdooEntity, new();
    }
}
