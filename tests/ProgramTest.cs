/*
 * Base class for the tests: each instance works in a new temp folder made current, with
 * Unimicro.xml copied from the nearest folder above the test output that has one. It runs Program
 * in the same process and collects its log messages and exit code. Tests run one at a time because
 * they share the current directory, Environment.ExitCode and one static MemoryAppender.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using Selletec.ErpLink.Contracts;
using Selletec.ErpLink.Unimicro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Unimicro.Tests
{
    /// <summary>
    /// Runs the program as a user does: in a folder of its own, with the repository's Unimicro.xml and a new unimicro.db.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        private static readonly MemoryAppender _log = new MemoryAppender();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "unimicro-test-" + Guid.NewGuid().ToString("N"));

        static ProgramTest()
        {
            // Sends the log of Program's assembly to the memory appender, once per process.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Program).Assembly), _log);
        }

        protected ProgramTest()
        {
            Directory.CreateDirectory(_folder);
            Directory.SetCurrentDirectory(_folder);
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Unimicro.xml"))) root = Path.GetDirectoryName(root);
            File.Copy(Path.Combine(root, "Unimicro.xml"), "Unimicro.xml");
        }

        protected string Logged { get; private set; }

        public virtual void Dispose()
        {
            // Moves out of the folder before deleting it, since Windows will not delete a
            // process's current directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(_folder, true);
        }

        protected static void EditSettings(Action<XElement> edit)
        {
            var settings = XDocument.Load("Unimicro.xml");
            edit(settings.Root);
            settings.Save("Unimicro.xml");
        }

        protected int Run(params string[] args)
        {
            // Cleared first so that Logged holds only this run's messages.
            _log.Clear();
            new Program().Start(ImportProgram.Unimicro, args);
            Logged = string.Join(Environment.NewLine, _log.GetEvents().Select(e => e.RenderedMessage));
            var exitCode = Environment.ExitCode;
            // Reset so that the next Run starts from 0, which the tests read as success and 1 as
            // failure.
            Environment.ExitCode = 0;
            return exitCode;
        }

        protected int Import(string orderXml)
        {
            // The order always goes to order.xml, so the log names that file, for example
            // "Imported order.xml: 1".
            File.WriteAllText("order.xml", orderXml);
            return Run("import", "order.xml");
        }

        /// <summary>Reads the first row's value from the stand-in's company database.</summary>
        protected static string Query(string sql)
        {
            return new SqlReader("Driver=SQLite3;Database=unimicro.db").Read(sql, "v");
        }
    }
}
