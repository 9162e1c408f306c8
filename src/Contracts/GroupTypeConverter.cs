using System.ComponentModel;

namespace Selletec.ErpLink
{
    /// <summary>
    /// Converter of settings that are edited as plain text.
    /// </summary>
    public class GroupTypeConverter : StringConverter
    {
    }
}
