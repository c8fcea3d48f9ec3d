using com.evrivo.lib.OdooQuareVan.Models.Entities;

namespace com.evrivo.lib.OdooQuareVan.Dao
{
    /// <summary>
    /// Search to run: conditions, paging, inclusions and the context they are taken from
    /// </summary>
    public class OdooSpecification<T> where T : IOdooEntity, new()
    {
        /// <summary>
        /// Defaults to a new empty cache. Assign a shared one to reuse elements read by earlier
        /// searches.
        /// </summary>
        public OdooDataContext Context { get; set; } = new OdooDataContext();

        public bool IncludeOnlyFromContext { get; set; }

        public List<OdooDataInclude> Includes { get; set; } = new List<OdooDataInclude>();

        public int? Take { get; set; }

        public int? Skip { get; set; }

        public List<OdooCondition<T>> Conditions { get; set; } = new List<OdooCondition<T>>();
    }
}
