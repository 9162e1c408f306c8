using System.Collections.Generic;
using Selletec.ErpLink.Contracts;

namespace Selletec.ErpLink
{
    /// <summary>
    /// Settings shared by every ERP program.
    /// </summary>
    public class SettingsBase
    {
        /// <summary>
        /// URL of the web shop's ErpLink service.
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// XSLT file that order files are transformed by before the import, if any.
        /// </summary>
        public string Xslt { get; set; }

        public List<ExportSettings> Exports { get; set; } = new List<ExportSettings>();
    }
}
