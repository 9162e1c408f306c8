namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// ERP programs that ErpLink connects to; the name is also the name of the settings file.
    /// </summary>
    public enum ImportProgram
    {
        Unimicro,
    }
}
