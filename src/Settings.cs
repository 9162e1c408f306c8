/*
 * Settings root that adds the Unimicro connection details, read from and written to an XML element
 * named "Unimicro".
 */
using System.Xml.Serialization;

namespace Selletec.ErpLink.Unimicro
{
    public class Settings : SettingsBase
    {

        private UnimicroSettings _unimicroSettings;

        [XmlElement("Unimicro")]
        public UnimicroSettings Connection
        {
            get { return _unimicroSettings; }
            set { _unimicroSettings = value; }
        }
    }
}
