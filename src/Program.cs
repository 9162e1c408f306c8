/*
 * Entry point for the Unimicro link: it starts the shared program base and supplies it an importer
 * and an exporter, both built from the Connection section of the loaded settings.
 */
using Selletec.ErpLink.Contracts;

namespace Selletec.ErpLink.Unimicro
{
    public class Program : ProgramBase<Settings>
    {
        private static void Main(string[] args)
        {
            new Program().Start(ImportProgram.Unimicro, args);
        }

        protected override IImporter CreateImporter()
        {
            return new UnimicroImporter(Settings.Connection);
        }

        protected override IExporter CreateExporter(ExportSettings settings)
        {
            return new Exporter(Settings.Connection, settings);
        }
    }
}
