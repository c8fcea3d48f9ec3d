using System.Linq.Expressions;

namespace com.evrivo.lib.OdooQuareVan.Dao
{
    /// <summary>
    /// Navigation property to fill after a search, with its own sub inclusions
    /// </summary>
    public class OdooDataInclude
    {
        public string PropertyName { get; set; } = "";

        public List<OdooDataInclude>? SubInclusions { get; set; }

        /// <summary>
        /// Take the included elements from the context only
        /// </summary>
        public bool CacheOnly { get; set; }

        /// <summary>
        /// Build the inclusions from property paths, e.g. p => p.Template.Variantes
        /// </summary>
        public static List<OdooDataInclude> Build<T>(params Expression<Func<T, object>>[] paths)
        {
            return Build<T>(paths.Select(path =>
            {
                List<string> names = new List<string>();
                // Walks the member chain from the innermost access outward. Inserting at 0 keeps
                // root-first order, e.g. p => p.Template.Variantes gives "Template.Variantes".
                for (Expression? e = path.Body; e is MemberExpression member; e = member.Expression)
                    names.Insert(0, member.Member.Name);
                return string.Join('.', names);
            }).ToArray());
        }

        /// <summary>
        /// Build the inclusions from dotted paths, e.g. "Nomenclatures.BomLines"
        /// </summary>
        public static List<OdooDataInclude> Build<T>(params string[] paths)
        {
            List<OdooDataInclude> includes = new List<OdooDataInclude>();
            foreach (string path in paths)
            {
                // Paths sharing a prefix share nodes, e.g. "A.B" and "A.C" give one A with sub
                // inclusions B and C.
                List<OdooDataInclude> level = includes;
                foreach (string name in path.Split('.'))
                {
                    OdooDataInclude? include = level.FirstOrDefault(i => i.PropertyName == name);
                    if (include == null)
                    {
                        include = new OdooDataInclude { PropertyName = name };
                        level.Add(include);
                    }
                    // Every node gets a non-null list, so leaf inclusions end with an empty
                    // SubInclusions.
                    level = include.SubInclusions ??= new List<OdooDataInclude>();
                }
            }
            return includes;
        }
    }
}
