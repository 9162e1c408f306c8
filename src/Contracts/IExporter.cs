namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// Runs the queries of one export.
    /// </summary>
    public interface IExporter
    {
        void Open();

        void Close();

        void Export(ExportQuery query);
    }
}
