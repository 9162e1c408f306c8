/*
 * Two import modes, Create and Update, with fixed values 0 and 1.
 */
namespace Selletec.ErpLink.Unimicro
{
    internal enum ImportAction
    {
        Create = 0,
        Update = 1,
    }
}
