using System.Collections.Generic;

namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// One export: its queries and the web shop's handler their files are uploaded to.
    /// </summary>
    public class ExportSettings
    {
        public string UploadHandlerName { get; set; }

        public List<ExportQuery> Queries { get; set; } = new List<ExportQuery>();
    }
}
