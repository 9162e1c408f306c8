using System.Xml;
using System.Xml.Xsl;

namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// Imports order documents into the ERP.
    /// </summary>
    public interface IImporter
    {
        bool IsXsltExtensionsExists { get; }

        void AddXsltExtensions(XsltArgumentList argumentList);

        void Open();

        void Close();

        /// <summary>
        /// Imports one order document.
        /// </summary>
        /// <returns>The number of the imported order.</returns>
        string Import(XmlDocument orderXml);
    }
}
