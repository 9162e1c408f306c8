/*
 * Connection details for a Unimicro account, serialized to XML. Login, Password and Year are
 * written as elements, while ClientId and UserName are excluded from serialization and so hold
 * only values set in code. UserName reads and writes Login, so the two always hold the same value.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Selletec.ErpLink.Unimicro
{
    public class UnimicroSettings
    {
        private short _clientId;
        private string _login;
        private string _password;
        private short _year;

        [XmlIgnore]
        [Obsolete("This setting must be replaced by Login")]
        public short ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;
            }
        }

        /// <summary>
        /// Serialized as a plain string element and edited through GroupTypeConverter; its display
        /// name shows one client example and one user example.
        /// </summary>
        [TypeConverter(typeof(GroupTypeConverter))]
        [XmlElement(Type = typeof(string))]
        [DisplayName("UserName (C: 1234; U: 1244)")]
        [Description("Clent or User number of your Unimicro account")]
        public string Login
        {
            get
            {
                return _login;
            }
            set
            {
                _login = value;
            }
        }

        [XmlIgnore]
        [Obsolete("This setting must be replaced by Login")]
        public string UserName
        {
            get
            {
                return Login;
            }
            set
            {
                Login = value;
            }
        }


        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// Passed to UnimicroServer along with ClientId, Login and Password when the importer or
        /// the exporter opens a connection.
        /// </summary>
        public short Year
        {
            get
            {
                return _year;
            }
            set
            {
                _year = value;
            }
        }
    }
}
