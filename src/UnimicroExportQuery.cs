using Selletec.ErpLink.Contracts;

namespace Selletec.ErpLink.Unimicro
{
    /// <summary>
    /// Export query run through Unimicro's database, or straight by ODBC when a connection string is given.
    /// </summary>
    public class UnimicroExportQuery : ExportQuery
    {
        /// <summary>
        /// ODBC connection string; empty for a query through Unimicro.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Column that holds the content; "XML" when not given.
        /// </summary>
        public string ContentColumn { get; set; }
    }
}
