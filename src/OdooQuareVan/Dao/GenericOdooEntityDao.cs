/*
 * Maps typed entity classes onto remote Odoo models over XML-RPC. A common-service proxy
 * authenticates once and keeps the uid, and an object-service proxy then runs execute_kw calls
 * such as search_read, create, write, unlink and fields_get. Reads go through GetRequest, which
 * turns result structs into entities, adds them to the shared Context cache and, when Includes is
 * set, loads related records through IncludeSubElements. IncludeSubElements uses a second dao that
 * shares the same Context and calls GetByIds by reflection. Most proxy calls run inside a started
 * Task so callers can await them.
 */
using com.evrivo.lib.OdooQuareVan.Helpers;
using com.evrivo.lib.OdooQuareVan.Models.Config;
using com.evrivo.lib.OdooQuareVan.Models.Entities;
using com.evrivo.lib.OdooQuareVan.Models.Exceptions;
using Horizon.XmlRpc.Client;
using Horizon.XmlRpc.Core;
using System.Linq.Expressions;
using System.Reflection;

namespace com.evrivo.lib.OdooQuareVan.Dao
{
    internal class GenericOdooEntityDao : IOdooEntityDao
    {
        /// <summary>
        /// rpc proxy for common service
        /// </summary>
        private IOdooXmlRpcServiceProxy _commonProxy;

        /// <summary>
        /// rpc proxy for object service
        /// </summary>
        private IOdooXmlRpcServiceProxy _objectProxy;

        /// <summary>
        /// uid retrieved when authenticate
        /// </summary>
        private int? _uid;

        /// <summary>
        /// odoo config
        /// </summary>
        private OdooXmlRpcConfig _config;

        /// <summary>
        /// default xmlrpc context
        /// </summary>
        private XmlRpcStruct _defaultContext
        {
            get
            {
                // Built anew on every read, so each request gets its own struct. The language
                // comes from config, and both company entries are fixed to 1.
                return new XmlRpcStruct
                {
                    { "lang", _config.Language },
                    { "company_id", 1 },
                    { "allowed_company_ids", new int[]{1} }
                };
            }
        }

        /// <summary>
        /// Dao Constructor
        /// </summary>
        /// <param name="odooXmlRpcConfig"></param>
        public GenericOdooEntityDao(OdooXmlRpcConfig odooXmlRpcConfig)
        {
            // The config must be stored first because both proxies read their URL, certificates
            // and timeout from it.
            _config = odooXmlRpcConfig;
            // create XmlRpc proxies
            _commonProxy = XmlRpcProxyGen.Create<IOdooXmlRpcServiceProxy>();
            _commonProxy.Url = _config.OdooXmlRpcCommonUrl;
            // Every certificate in the config is added to this proxy's client certificate
            // collection; the object proxy below gets the same set.
            _commonProxy.ClientCertificates.AddRange(_config.Certificates);
            _commonProxy.Timeout = _config.Timeout;
            // create XmlRpc proxies
            _objectProxy = XmlRpcProxyGen.Create<IOdooXmlRpcServiceProxy>();
            // The object proxy shares the common proxy's certificates and timeout and differs only
            // by URL.
            _objectProxy.Url = _config.OdooXmlRpcObjectUrl;
            _objectProxy.ClientCertificates.AddRange(_config.Certificates);
            _objectProxy.Timeout = _config.Timeout;
        }

        /// <summary>
        /// Cached Elements
        /// </summary>
        public OdooDataContext Context { get; set; } = new OdooDataContext();

        /// <summary>
        /// Cache only
        /// </summary>
        public bool CacheOnly { get; set; }

        /// <summary>
        /// Element to include
        /// </summary>
        public List<OdooDataInclude>? Includes { get; set; }

        /// <summary>
        /// Check if the API is authenticated
        /// </summary>
        /// <returns></returns>
        private bool IsAuthenticated()
        {
            return _uid != null;
        }

        /// <summary>
        /// Authenticate to Odoo
        /// </summary>
        /// <returns></returns>
        /// <exception cref="OdooApiException"></exception>
        private async Task Authenticate()
        {
            // The uid is fetched once per dao instance. The nested dao built in IncludeSubElements
            // has its own uid, so it authenticates again on its first request.
            if (IsAuthenticated())
                return;
            try
            {
                // The blocking XML-RPC call runs in a cold Task that is started and then awaited.
                // An exception thrown inside it surfaces at the await, which is why the catch
                // below sees XmlRpcFaultException.
                Task task = new Task(() =>
                {
                    _uid = _commonProxy.Authenticate(_config.Database, _config.Username, _config.ApiKey, "");
                });
                task.Start();
                await task;
            }
            catch (XmlRpcFaultException exc)
            {
                // Only the fault string is carried into the OdooApiException.
                throw new OdooApiException(exc.FaultString);
            }
        }

        /// <summary>
        /// Return all elements matching conditions
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="conditions"></param>
        /// <returns></returns>
        /// <exception cref="OdooApiException"></exception>
        /// <exception cref="OdooColumnCastException"></exception>
        public async Task<IEnumerable<T>> GetRequest<T>(object[] conditions, int? take = null, int? skip = null) where T : IOdooEntity, new()
        {
            await Authenticate();
            // The model name and the list of fields to read both come from T through the helper,
            // so the returned structs match what FromXmlRpcStructArray expects.
            string modelname = OdooEntityHelper.GetModelName<T>();
            string[] fields = OdooEntityHelper.GetFieldNames<T>();
            XmlRpcStruct keywords = new XmlRpcStruct { { "fields", fields }, { "context", _defaultContext } };
            // limit and offset are sent only when given, so null leaves them to the server. For
            // example, take=10 and skip=20 returns the 21st to 30th matching records.
            if (take != null)
                keywords["limit"] = take;
            if (skip != null)
                keywords["offset"] = skip;


            Task<object[]> task = new Task<object[]>(() =>
            {
                // A null uid throws UnauthorizedAccessException inside the task. A result that is
                // not an object array becomes an empty array, giving an empty result.
                return _objectProxy.ExecuteKw(_config.Database, _uid ?? throw new UnauthorizedAccessException(), _config.ApiKey, modelname, "search_read", new object[] { conditions }, keywords) as object[] ?? Array.Empty<object>();
            });
            task.Start();
            // Every returned item is cast to XmlRpcStruct, so an item of another type throws
            // InvalidCastException.
            XmlRpcStruct[] results = (await task).Select(o => (XmlRpcStruct)o).ToArray();
            IEnumerable<T> mappedResult = OdooEntityHelper.FromXmlRpcStructArray<T>(results);
            // Results are cached before includes run, so the nested lookups and later GetById
            // calls can find them in Context.
            Context.Add(mappedResult);

            // Includes are expanded only when some are configured and at least one entity came
            // back.
            if (Includes != null && Includes.Any() && mappedResult.Any())
            {
                await this.IncludeSubElements(mappedResult);
            }
            return mappedResult;
        }

        /// <summary>
        /// Include elements from searched result
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="elements"></param>
        /// <returns></returns>
        private async Task IncludeSubElements<T>(IEnumerable<T> elements) where T : IOdooEntity, new()
        {
            // For each include, a Many2One property is filled from a sibling property holding one
            // related id, and a One2Many property is filled from a sibling property holding an
            // IEnumerable<int> of ids.
            Type objectType = typeof(T);
            // A single nested dao is reused for every include. Before each load it is given that
            // include's sub-inclusions and cache flag, and this Context, so records already cached
            // are not fetched again.
            GenericOdooEntityDao dao = new GenericOdooEntityDao(_config);
            foreach (var include in Includes ?? [])
            {
                // include.PropertyName must match a public property of T.
                PropertyInfo property = objectType.GetProperty(include.PropertyName);
                if (property.GetCustomAttribute<Many2OnePropertyAttribute>() is Many2OnePropertyAttribute m2oAttribute)
                {
                    PropertyInfo idProperty = objectType.GetProperty(m2oAttribute.Name);

                    // Ids of zero or below are dropped, and the HashSet removes duplicates. For
                    // example, parent ids 5, 5 and 0 lead to a single lookup for {5}.
                    HashSet<int> ids = new HashSet<int>(elements.Select(e => (int)idProperty.GetValue(e)!).Where(i => i > 0));
                    if (ids.Any())
                    {
                        dao.Includes = include.SubInclusions;
                        dao.Context = this.Context;
                        dao.CacheOnly = include.CacheOnly;
                        // The Many2One property's own type is the entity type to load.
                        var data = await dao.GetByIdsTyped(ids, property.PropertyType) as System.Collections.IEnumerable;
                        List<IOdooEntity> subElements = new List<IOdooEntity>();
                        if (data != null)
                        {
                            foreach (var d in data)
                            {
                                subElements.Add((IOdooEntity)d);
                            }
                            if (subElements.Any())
                            {
                                foreach (T e in elements)
                                {
                                    if (idProperty.GetValue(e) is int eltId)
                                    {
                                        // Each element gets the loaded record whose Id equals its
                                        // stored id, or null when none was loaded.
                                        property.SetValue(e, subElements.FirstOrDefault(se => se.Id == eltId));
                                    }
                                }
                            }
                        }
                    }
                }
                else if (property.GetCustomAttribute<One2ManyPropertyAttribute>() is One2ManyPropertyAttribute o2mAttribute)
                {
                    PropertyInfo idProperty = objectType.GetProperty(o2mAttribute.Name);

                    // All id lists are flattened into one set. For example, [1,2] and [2,3] give
                    // {1,2,3}, so each related record is requested once.
                    HashSet<int> ids = new HashSet<int>(elements.SelectMany(element => (idProperty.GetValue(element) as IEnumerable<int>) ?? Array.Empty<int>()).Where(i => i > 0));
                    if (ids.Any())
                    {
                        dao.Includes = include.SubInclusions;
                        dao.Context = this.Context;
                        dao.CacheOnly = include.CacheOnly;
                        // The related entity type is the first generic argument of the collection
                        // property, so the property must be a generic type that can hold the array
                        // that SetValueArray assigns.
                        var data = await dao.GetByIdsTyped(ids, property.PropertyType.GenericTypeArguments[0]) as System.Collections.IEnumerable;
                        List<IOdooEntity> subElements = new List<IOdooEntity>();
                        if (data != null)
                        {
                            foreach (var d in data)
                                subElements.Add((IOdooEntity)d);
                            if (subElements.Any())
                                foreach (T e in elements)
                                {
                                    IEnumerable<int> eltIds = (IEnumerable<int>)idProperty.GetValue(e);
                                    // Elements with a null or empty id list keep their current
                                    // property value.
                                    if (eltIds != null && eltIds.Any())
                                    {
                                        SetValueArrayTyped(property, e, subElements.Where(se => eltIds.Contains(se.Id)));
                                    }
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Casts each entity to T and assigns a T[]. The method is public because
        /// SetValueArrayTyped finds it through GetMethod without binding flags, which only returns
        /// public methods.
        /// </summary>
        public void SetValueArray<T>(PropertyInfo property, object dest, IEnumerable<IOdooEntity> value) where T : IOdooEntity
        {
            property.SetValue(dest, value.Select(e => (T)e).ToArray());
        }
        public void SetValueArrayTyped(PropertyInfo property, object dest, IEnumerable<IOdooEntity> value)
        {
            // Reflection closes SetValueArray over the element type, which is only known at
            // runtime.
            this.GetType().GetMethod("SetValueArray").MakeGenericMethod(property.PropertyType.GenericTypeArguments[0]).Invoke(this, new object[] { property, dest, value });
        }

        /// <summary>
        /// Closes the public GetByIds over a runtime type, awaits the returned task and reads its
        /// Result by reflection. The caller receives the IEnumerable of that type boxed as object.
        /// </summary>
        private async Task<object> GetByIdsTyped(IEnumerable<int> ids, Type type)
        {
            // Obtient la méthode
            MethodInfo method = this.GetType().GetMethod("GetByIds").MakeGenericMethod(type);

            // Appelle la méthode avec la liste des IDs
            Task task = method.Invoke(this, new object[] { ids }) as Task;
            // Result is read only after the await, so the read does not block.
            var resultProperty = task.GetType().GetProperty("Result");

            // Attend la fin de l'exécution de la tâche
            await task;

            // Retourne la liste résultante
            return resultProperty.GetValue(task);
        }

        /// <summary>
        /// Return all elements
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<IEnumerable<T>> GetAll<T>(int? take = null, int? skip = null) where T : IOdooEntity, new()
        {
            // The domain is a single leaf comparing true with true, so no field filter is applied.
            // take and skip still page the result.
            object[] conditions = new object[] { new object[] { true, "=", true } };
            return await this.GetRequest<T>(conditions, take, skip);
        }

        /// <summary>
        /// Return element matching id
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<object> GetByIdTyped(object id, Type type)
        {
            // Obtient la méthode
            MethodInfo method = this.GetType().GetMethod("GetById").MakeGenericMethod(type);

            // Appelle la méthode avec l'id
            Task task = method.Invoke(this, new object[] { id }) as Task;
            var resultProperty = task.GetType().GetProperty("Result");

            // Attend la fin de l'exécution de la tâche
            await task;

            // Retourne l'élément résultant
            return resultProperty.GetValue(task);
        }

        /// <summary>
        /// Return element matching id
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<T> GetById<T>(int id) where T : IOdooEntity, new()
        {
            // cache
            T? localData = this.Context.GetById<T>(id);
            // On a cache hit no remote call is made, but includes are still expanded on the cached
            // entity.
            if (localData != null)
            {
                // Sub include on this model
                await IncludeSubElements(new[] { localData });
                return localData;
            }

            // In cache-only mode a miss returns default, which is null for reference entity types.
            if (CacheOnly)
                return default;

            // web search
            object[] conditions = new object[] { new object[] { "id", "=", id } };
            // Returns default when no record has this id.
            return (await this.GetRequest<T>(conditions)).FirstOrDefault();
        }

        /// <summary>
        /// Return elements matching ids
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<IEnumerable<T>> GetByIds<T>(IEnumerable<int> ids) where T : IOdooEntity, new()
        {
            // cache
            IEnumerable<T> cache = this.Context!.GetData<T>().Where(t => ids.Contains(t.Id)).ToList();
            if (Includes != null && Includes.Any() && cache.Any())
            {
                await IncludeSubElements(cache);
            }

            // web search
            OdooCondition<T> c = new OdooCondition<T>("id", OdooOperator.IN, ids.Where(i => cache.All(e => e.Id != i)).ToArray());
            List<T> elements = new List<T>();
            // Fetched records come first and cached ones after, so the order does not follow the
            // ids. With CacheOnly set, only cached records are returned.
            if (!CacheOnly)
                elements.AddRange(await this.GetByCondition<T>(c));
            elements.AddRange(cache);
            return elements;
        }

        /// <summary>
        /// Return all the elements matching the condition
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<T>> GetByCondition<T>(int? take, int? skip, OdooCondition<T>[] conditions) where T : IOdooEntity, new()
        {
            // Each condition becomes one [field, operator, value] triple. The triples are sent
            // together as one domain list, which Odoo combines with AND.
            object[] conditionsXmlRpc = conditions.Select(c => c.ToXmlRpcCondition()).ToArray();
            return await this.GetRequest<T>(conditionsXmlRpc, take, skip);
        }

        /// <summary>
        /// Return all elements matching the condition
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<T>> GetByCondition<T>(params OdooCondition<T>[] conditions) where T : IOdooEntity, new()
        {
            // Passing null for take and skip sends no limit or offset.
            return GetByCondition(null, null, conditions);
        }

        /// <summary>
        /// Create an element and return it
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <param name="insertedFields"></param>
        /// <returns></returns>
        /// <exception cref="OdooEntityException"></exception>
        /// <exception cref="OdooApiException"></exception>
        public async Task<T> Add<T>(T element, params string[] insertedFields) where T : IOdooEntity, new()
        {
            await Authenticate();
            string modelname = OdooEntityHelper.GetModelName<T>();
            XmlRpcStruct keywords = new XmlRpcStruct { { "context", _defaultContext } };
            try
            {
                // create receives the entity serialized to a struct through ToXmlRpcStruct, which
                // is given false and the chosen field names.
                Task<int?> task = new Task<int?>(() =>
                {
                    return _objectProxy.ExecuteKw(
                        _config.Database,
                        _uid ?? throw new UnauthorizedAccessException(),
                        _config.ApiKey,
                        modelname,
                        "create",
                        new object[] { element.ToXmlRpcStruct(false, insertedFields) },
                        keywords
                    ) as int?;
                });
                task.Start();
                // create returns the new record id. A result that is not an int raises
                // OdooEntityException.
                int result = await task ?? throw new OdooEntityException("Creation bug");
                // The new record is read back through GetById, which caches it and expands
                // includes. A fault during that read is also converted by the catch below.
                return await this.GetById<T>(result);
            }
            catch (XmlRpcFaultException exc)
            {
                throw new OdooApiException(exc.FaultString);
            }
        }

        /// <summary>
        /// Create an element and return its id
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <returns></returns>
        public async Task<int> AddWithoutGet<T>(T element, params string[] insertedFields) where T : IOdooEntity, new()
        {
            await Authenticate();
            string modelname = OdooEntityHelper.GetModelName<T>();
            // The create call is the same as in Add, but the id is returned without a read back,
            // so nothing is added to Context.
            XmlRpcStruct keywords = new XmlRpcStruct();
            keywords["context"] = _defaultContext;
            try
            {
                Task<int?> task = new Task<int?>(() =>
                {
                    return _objectProxy.ExecuteKw(
                        _config.Database,
                        _uid ?? throw new UnauthorizedAccessException(),
                        _config.ApiKey,
                        modelname,
                        "create",
                        new object[] { element.ToXmlRpcStruct(false, insertedFields) },
                        keywords
                    ) as int?;
                });
                task.Start();
                return await task ?? throw new OdooEntityException("Creation bug");
            }
            catch (XmlRpcFaultException exc)
            {
                throw new OdooApiException(exc.FaultString);
            }
        }

        /// <summary>
        /// Update an element
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <param name="updatedFields"></param>
        /// <returns></returns>
        /// <exception cref="OdooEntityException"></exception>
        /// <exception cref="OdooApiException"></exception>
        public async Task<bool> Update<T>(T element, params string[] updatedFields) where T : IOdooEntity, new()
        {
            await Authenticate();
            string modelname = OdooEntityHelper.GetModelName<T>();
            XmlRpcStruct keywords = new XmlRpcStruct { { "context", _defaultContext } };
            try
            {
                Task<bool> task = new Task<bool>(() =>
                {
                    // write takes the list of ids and the values struct. The reply is cast to
                    // bool, so a non-boolean reply throws InvalidCastException.
                    return (bool)_objectProxy.ExecuteKw(
                        _config.Database,
                        _uid ?? throw new UnauthorizedAccessException(),
                        _config.ApiKey,
                        modelname,
                        "write",
                        new object[] { new object[] { element.Id }, element.ToXmlRpcStruct(false, updatedFields) },
                        keywords
                    );
                });
                task.Start();
                bool result = await task;
                // A false reply raises OdooEntityException, so a value returned from this method
                // is always true.
                if (!result)
                    throw new OdooEntityException("Update bug");
                return result;
            }
            catch (XmlRpcFaultException exc)
            {
                throw new OdooApiException(exc.FaultString);
            }
        }

        /// <summary>
        /// Delete the element matching the id
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <exception cref="OdooApiException"></exception>
        public async Task Delete<T>(int id) where T : IOdooEntity, new()
        {
            await Authenticate();
            string modelname = OdooEntityHelper.GetModelName<T>();
            try
            {
                Task task = new Task(() =>
                {
                    // unlink takes a one-id list, and its reply is ignored.
                    _objectProxy.ExecuteKw(
                        _config.Database,
                        _uid ?? throw new UnauthorizedAccessException(),
                        _config.ApiKey,
                        modelname,
                        "unlink",
                        new object[] { new object[] { id } },
                        new XmlRpcStruct { { "context", _defaultContext } }
                    );
                });
                task.Start();
                await task;
            }
            catch (XmlRpcFaultException exc)
            {
                throw new OdooApiException(exc.FaultString);
            }
        }
        /// <summary>
        /// Returns a list whose first dictionary maps each kept field name to its Odoo type,
        /// followed by one dictionary per matching record with the values as returned.
        /// </summary>
        public async Task<List<Dictionary<string, object>>> GetAllFieldsByCondition<T>(object[] conditions, params string[] IgnoredTypes) where T : IOdooEntity, new()
        {
            await Authenticate();
            string modelname = OdooEntityHelper.GetModelName<T>();

            // fields_get is called directly rather than in a Task, and only the string, store,
            // type and readonly attributes are requested for each field.
            var fieldsXmlRpc = _objectProxy.ExecuteKw(_config.Database, _uid ?? throw new UnauthorizedAccessException(), _config.ApiKey, modelname, "fields_get", new object[] { }, new XmlRpcStruct
            {
                { "attributes", new string [] { "string", "store", "type", "readonly" } },
                { "context", _defaultContext }
            });

            List<string> avFields = new List<string>();
            Dictionary<string, object> dicFields = new Dictionary<string, object>();
            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
            // The type map is added first so it stays at index 0; it is filled in by the loop
            // below.
            results.Add(dicFields);
            foreach (object key in ((XmlRpcStruct)fieldsXmlRpc).Keys)
            {
                var fieldType = ((XmlRpcStruct)((XmlRpcStruct)fieldsXmlRpc)[key])["type"];
                bool fieldReadOnly = (bool)((XmlRpcStruct)((XmlRpcStruct)fieldsXmlRpc)[key])["readonly"];
                bool fieldIsStored = (bool)((XmlRpcStruct)((XmlRpcStruct)fieldsXmlRpc)[key])["store"];
                fieldReadOnly = false;
                // A field is read only when it is stored and its type is not listed in
                // IgnoredTypes. For example, with IgnoredTypes "binary", a stored binary field is
                // skipped.
                if (!(IgnoredTypes.Contains(fieldType) || fieldReadOnly))
                {
                    if (fieldIsStored)
                    {
                        dicFields[(string)key] = fieldType;
                        avFields.Add((string)key);
                    }
                }
            }
            var fields = avFields.ToArray();
            Task<object[]> t = new Task<object[]>(() =>
            {
                // search_read asks only for the fields kept above, with the same domain format as
                // GetRequest.
                return _objectProxy.ExecuteKw(_config.Database, _uid ?? throw new UnauthorizedAccessException(), _config.ApiKey, modelname, "search_read", new object[] { conditions }, new XmlRpcStruct { { "fields", fields }, { "context", _defaultContext } }) as object[] ?? Array.Empty<object>();
            });
            t.Start();
            XmlRpcStruct[] resultsXmlRpc = (await t).Select(o => (XmlRpcStruct)o).ToArray();
            foreach (var r in resultsXmlRpc)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                // Each record struct is copied key by key into a plain dictionary.
                foreach (string key in r.Keys)
                {
                    result[key] = r[key];
                }
                results.Add(result);
            }
            return results;
        }
    }
}
