/*
 * Exports the results of configured queries as XML files through each query's SaveFile, using one
 * of two sources per query. A query with a connection string is read directly over SQL with
 * SqlReader, and one without goes through the DBWrapper of a UnimicroServer. Open builds that
 * wrapper only when at least one query lacks a connection string, so Open must run before Export
 * for such queries. The content column defaults to "XML", and each file is named after its query
 * with ".xml" appended.
 */
using System;
using System.Linq;
using log4net;
using Selletec.ErpLink.Contracts;

namespace Selletec.ErpLink.Unimicro
{
    public class Exporter : IExporter
    {
        private const string CONTENT_COLUMN_NAME = "XML"; 
        private static readonly ILog _log = LogManager.GetLogger(typeof(Exporter));
        private readonly UnimicroSettings _connection;
        private readonly ExportSettings _settings;
        private DBWrapper _db;

        private bool HasApiQueries
        {
            // True when any configured query has a null or empty connection string, meaning it
            // needs the Unimicro connection.
            get { return _settings.Queries.Cast<UnimicroExportQuery>().Any(query => string.IsNullOrEmpty(query.ConnectionString)); }
        }

        public Exporter(UnimicroSettings connection, ExportSettings settings)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            _connection = connection;
            _settings = settings;
        }

        public void Open()
        {
            if (HasApiQueries)
            {
                var server = new UnimicroServer(_connection.ClientId, _connection.Login, _connection.Password, _connection.Year);
                _db = server.GetDbWrapper();
            }
        }

        public void Close()
        {
        }
            
        public void Export(ExportQuery query)
        {
            // Throws InvalidCastException if the query is not a UnimicroExportQuery.
            Export((UnimicroExportQuery)query);
        }

        private void Export(UnimicroExportQuery query)
        {
            _log.InfoFormat("Processing query: \"{0}\".", query.Name);
            if (!string.IsNullOrEmpty(query.ConnectionString))
            {
                DirectExport(query);
            }
            else
            {
                UnimicroExport(query);
            }
        }

        private void DirectExport(UnimicroExportQuery exportQuery )
        {
            var sqlReader = new SqlReader(exportQuery.ConnectionString);
            string content = sqlReader.Read(exportQuery.Query, exportQuery.ContentColumn??CONTENT_COLUMN_NAME);
            
            // No file is written when the reader yields null content.
            if (content != null)
                exportQuery.SaveFile(content, exportQuery.Name + ".xml", _settings.UploadHandlerName);
        }

        private void UnimicroExport(UnimicroExportQuery exportQuery)
        {
            // The selected value is turned into a string with ToString, and the file is then saved
            // in every case, unlike the direct path, which skips null content.
            string content = _db.SelectValue(exportQuery.Query, exportQuery.ContentColumn ?? CONTENT_COLUMN_NAME, string.Empty, false).ToString();
            string filename = exportQuery.Name + ".xml";
            
            exportQuery.SaveFile(content, filename, _settings.UploadHandlerName);
        }
    }
}
