using com.evrivo.lib.OdooQuareVan.Models.Entities;

namespace com.evrivo.lib.OdooQuareVan.Dao
{
    /// <summary>
    /// Cache of the elements already read, by type and id
    /// </summary>
    public class OdooDataContext
    {
        /// <summary>
        /// Keyed by the entity's CLR type, so one model mapped by two classes is cached twice.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<int, IOdooEntity>> _data = new Dictionary<Type, Dictionary<int, IOdooEntity>>();

        /// <summary>
        /// Add the elements, replacing the cached ones with the same id
        /// </summary>
        public void Add<T>(IEnumerable<T> elements) where T : IOdooEntity
        {
            if (!_data.TryGetValue(typeof(T), out Dictionary<int, IOdooEntity>? byId))
            {
                byId = new Dictionary<int, IOdooEntity>();
                _data[typeof(T)] = byId;
            }
            foreach (T element in elements)
                byId[element.Id] = element;
        }

        public IEnumerable<T> GetData<T>() where T : IOdooEntity
        {
            // Returns a copy, so callers may enumerate it while Add changes the cache.
            return _data.TryGetValue(typeof(T), out Dictionary<int, IOdooEntity>? byId) ? byId.Values.Cast<T>().ToList() : [];
        }

        public T? GetById<T>(int id) where T : IOdooEntity
        {
            // Returns default, null for entity classes, when the type or the id is not cached.
            return _data.TryGetValue(typeof(T), out Dictionary<int, IOdooEntity>? byId) && byId.TryGetValue(id, out IOdooEntity? element) ? (T)element : default;
        }
    }
}
