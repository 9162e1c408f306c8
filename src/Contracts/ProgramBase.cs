/*
 * Runs one pass of an ERP link console program. Start checks the command, deserializes the
 * settings file named after the program and sets the shared ServiceAgent, then hands off to Import
 * or Export. Import sends each order file to one importer that stays open for the whole run, after
 * the configured XSLT if there is one. Export opens a separate exporter for each export and runs
 * its queries in order. Any exception ends the run, is logged and sets exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using log4net;
using log4net.Config;

namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// Console program of an ERP link: reads its settings and runs the import or the export.
    /// </summary>
    /// <typeparam name="TSettings">Settings of the ERP program.</typeparam>
    public abstract class ProgramBase<TSettings> where TSettings : SettingsBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ProgramBase<>));

        protected TSettings Settings { get; private set; }

        protected abstract IImporter CreateImporter();

        protected abstract IExporter CreateExporter(ExportSettings settings);

        /// <summary>
        /// Runs "import FILE..." or "export"; the exit code is 1 when it fails.
        /// </summary>
        public void Start(ImportProgram program, string[] args)
        {
            var repository = LogManager.GetRepository(typeof(ProgramBase<TSettings>).Assembly);
            // Console logging is set up only when no log4net configuration has been loaded for
            // this assembly's repository, so an existing setup is kept.
            if (!repository.Configured)
            {
                BasicConfigurator.Configure(repository);
            }

            var command = args.Length > 0 ? args[0] : null;
            // A missing first argument gives null and fails this check, so no settings are read
            // for a bad command line.
            if (command != "import" && command != "export")
            {
                _log.Error(string.Format("Usage: {0} import FILE... | {0} export", program));
                Environment.ExitCode = 1;
                return;
            }

            try
            {
                // The settings file is named after the enum value and opened relative to the
                // working directory, e.g. ImportProgram.Unimicro reads Unimicro.xml.
                Settings = ReadSettings(program + ".xml");
                // This must be set before Export runs, since ExportQuery.SaveFile uploads through
                // ServiceAgent.Current.
                ServiceAgent.Current = new ServiceAgent(Settings.ServiceUrl);

                if (command == "import")
                {
                    Import(args.Skip(1));
                }
                else
                {
                    Export();
                }
            }
            catch (Exception e)
            {
                _log.Error(string.Format("{0} failed: {1}", command, e.Message), e);
                Environment.ExitCode = 1;
            }
        }

        private static TSettings ReadSettings(string fileName)
        {
            // ExportQuery is abstract, so XmlSerializer must be told its concrete subclasses to
            // read the Queries lists; only subclasses in the settings type's assembly are found.
            var queryTypes = typeof(TSettings).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(ExportQuery))).ToArray();
            using (var stream = File.OpenRead(fileName))
            {
                return (TSettings)new XmlSerializer(typeof(TSettings), queryTypes).Deserialize(stream);
            }
        }

        private void Import(IEnumerable<string> fileNames)
        {
            var importer = CreateImporter();
            importer.Open();
            try
            {
                XslCompiledTransform transform = null;
                // The XSLT is compiled once and reused for every file.
                if (!string.IsNullOrEmpty(Settings.Xslt))
                {
                    transform = new XslCompiledTransform();
                    transform.Load(Settings.Xslt);
                }

                foreach (var fileName in fileNames)
                {
                    _log.Info(string.Format("Importing {0}", fileName));
                    var orderXml = new XmlDocument();
                    orderXml.Load(fileName);
                    if (transform != null)
                    {
                        orderXml = Transform(transform, orderXml, importer);
                    }

                    _log.Info(string.Format("Imported {0}: {1}", fileName, importer.Import(orderXml)));
                }
            }
            finally
            {
                importer.Close();
            }
        }

        private static XmlDocument Transform(XslCompiledTransform transform, XmlDocument orderXml, IImporter importer)
        {
            var arguments = new XsltArgumentList();
            if (importer.IsXsltExtensionsExists)
            {
                importer.AddXsltExtensions(arguments);
            }

            var result = new XmlDocument();
            // The writer must be disposed before result is returned, because the transform output
            // is committed to the document when the writer closes.
            using (var writer = result.CreateNavigator().AppendChild())
            {
                transform.Transform(orderXml, arguments, writer);
            }

            return result;
        }

        private void Export()
        {
            foreach (var exportSettings in Settings.Exports)
            {
                var exporter = CreateExporter(exportSettings);
                exporter.Open();
                try
                {
                    // An exception in one query skips the rest of this export and every later
                    // export, but Close still runs for this exporter.
                    foreach (var query in exportSettings.Queries)
                    {
                        exporter.Export(query);
                    }
                }
                finally
                {
                    exporter.Close();
                }
            }
        }
    }
}
