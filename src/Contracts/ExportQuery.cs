using System;
using System.IO;
using log4net;

namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// A query whose result is saved as a file and uploaded to the web shop.
    /// </summary>
    public abstract class ExportQuery
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ExportQuery));

        public string Name { get; set; }

        public string Query { get; set; }

        /// <summary>
        /// Writes the content to the file, then uploads it when a handler is named.
        /// </summary>
        public void SaveFile(string content, string fileName, string uploadHandlerName)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");

            File.WriteAllText(fileName, content);
            _log.Info(string.Format("Saved {0}", fileName));

            if (!string.IsNullOrEmpty(uploadHandlerName))
            {
                ServiceAgent.Current.UploadFile(uploadHandlerName, fileName, content);
                _log.Info(string.Format("Uploaded {0} to {1}", fileName, uploadHandlerName));
            }
        }
    }
}
