namespace com.evrivo.lib.OdooQuareVan.Dao
{
    /// <summary>
    /// Opérateurs des domaines Odoo
    /// </summary>
    public enum OdooOperator
    {
        /// <summary>
        /// The attribute holds the operator string sent in the domain.
        /// </summary>
        [ModelField("=")]
        EQUAL,

        [ModelField("like")]
        LIKE,

        [ModelField("in")]
        IN
    }
}
