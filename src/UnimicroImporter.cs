/*
 * Applies an order XML document to Unimicro: each element child of Root is dispatched by name to
 * create customers, articles, sales or purchase orders, record keys, or run SQL. Elements are
 * handled in document order and share a per-import key table, so an element can refer to ids made
 * by earlier ones through ValueOf children or {valueOf:name} SQL placeholders. Open must precede
 * Import and AddXsltExtensions, since both use the UnimicroServer it creates. Import returns the
 * sales order number, a fixed marker when only purchase orders were saved, or null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using log4net;
using Selletec.ErpLink.Contracts;

namespace Selletec.ErpLink.Unimicro
{
    internal class UnimicroImporter : IImporter
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(UnimicroImporter));
        private const string ROOT_TAG_NAME = "Root";
        private readonly UnimicroSettings _settings;
        private UnimicroServer _unimicroServer;
        /// <summary>
        /// Key table for the current Import only: SaveKey and SaveComponentKey fill it,
        /// GetElementText and SQL placeholders read it, and it is set to null when Import ends.
        /// </summary>
        private Dictionary<string, string> _keys;
        /// <summary>
        /// Result of Import; it is reset at the start of each call and set by sales and purchase
        /// order elements.
        /// </summary>
        private string _orderNumber;


        public UnimicroImporter(UnimicroSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            _settings = settings;
        }

        #region IImporter

        public bool IsXsltExtensionsExists
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Registers a UnimicroTransformationExtension under the urn:unimicro namespace so XSLT can
        /// call its Select and Execute; it needs an open connection and takes a wrapper from the
        /// current server.
        /// </summary>
        public void AddXsltExtensions(XsltArgumentList argumentList)
        {
            if (argumentList == null)
            {
                throw new ArgumentNullException("argumentList");
            }

            if (_unimicroServer == null)
            {
                throw new ApplicationException("Connection is closed. Use 'Open' method for connect to Unimicro.");
            }

            argumentList.AddExtensionObject(@"urn:unimicro", new UnimicroTransformationExtension(_unimicroServer.GetDbWrapper()));
        }

        public void Open()
        {
            _unimicroServer = new UnimicroServer(_settings.ClientId, _settings.Login, _settings.Password, _settings.Year);
        }

        /// <summary>
        /// Only drops the server reference; after this, AddXsltExtensions throws, and Import fails
        /// on any element that needs the server.
        /// </summary>
        public void Close()
        {
            _unimicroServer = null;
        }

        public string Import(XmlDocument orderXml)
        {
            if (orderXml == null)
                throw new ArgumentNullException("orderXml");
            // Starting each call with an empty table means keys never carry over between imports;
            // the finally block clears it even when an element throws.
            _keys = new Dictionary<string, string>();
            _orderNumber = null;

            try
            {
                // SelectSingleNode("Root") is relative to the document node, so the document
                // element itself must be named Root.
                var rootElement = (XmlElement)orderXml.SelectSingleNode(ROOT_TAG_NAME);

                if (rootElement == null)
                {
                    throw new ApplicationException(string.Format("Could not find root element '{0}'", ROOT_TAG_NAME));
                }

                // Only element children are processed, and order matters, because a key saved by
                // one element is visible only to later ones.
                foreach (XmlNode childNode in rootElement.ChildNodes)
                {
                    var childElement = childNode as XmlElement;
                    if (childElement != null)
                    {
                        ProcessElement(childElement);
                    }
                }

                return _orderNumber;
            }
            finally
            {
                _keys = null;
            }
        }

        #endregion

        private void ProcessElement(XmlElement element)
        {
            _log.Info(string.Format("'{0}' element processing", element.Name));

            // Names are matched case-sensitively, and any other element name aborts the whole
            // import.
            switch (element.Name)
            {
                case "Customer":
                    ImportCustomerData(element);
                    break;
                case "Article":
                    ImportArticleData(element);
                    break;
                case "SalesOrder":
                    ImportSalesOrderData(element);
                    break;
                case "PurchaseOrder":
                    ImportPurchaseOrderData(element);
                    break;
                case "SaveKey":
                    SaveKey(element);
                    break;
                case "Execute":
                    ExecuteSql(element);
                    break;
                default:
                    throw new ApplicationException(string.Format("Unknown element: '{0}'", element.Name));
            }

            _log.Info("Element processing complete");
        }

        private void ExecuteSql(XmlElement element)
        {
            // The SQL text comes from a Sql child when one is present, otherwise from the
            // element's full inner text.
            var rawSql = element["Sql"] != null ? element["Sql"].InnerText : element.InnerText;
            // Every element child, including Sql itself, becomes a named argument; duplicate child
            // names make ToDictionary throw.
            var args = element.ChildNodes.OfType<XmlElement>().ToDictionary(el => el.Name, GetElementText);

            // A false result from Execute is turned into an exception so the import stops.
            if(!_unimicroServer.GetDbWrapper().Execute(PrepareSql(rawSql, args), null))
                throw new InvalidOperationException("SQL statement was not successful.");
        }

        private string PrepareSql(string rawSql, IDictionary<string,string> args)
        {
            // Each placeholder such as {name} or {valueOf:name} is replaced by its value with
            // single quotes doubled. Example: with a child Name holding "O'Hara", "insert into t
            // values('{Name}')" becomes "insert into t values('O''Hara')". Any quotes around the
            // value must be in the SQL text itself.
            return new Regex("{(valueOf:)?\\w+}", RegexOptions.IgnoreCase).Replace(rawSql, 
                match=> EscapeSqlValue(GetSqlArgument(args, match.Value.Trim('{', '}'))));
        }

        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetSqlArgument(IDictionary<string, string> args, string argumentName)
        {
            try
            {
                // A valueOf: prefix reads from the import's key table; a plain name reads from the
                // Execute element's children.
                return argumentName.StartsWith("valueOf:")
                    ? _keys[argumentName.Replace("valueOf:", string.Empty)]
                    : args[argumentName];
            }
            catch(KeyNotFoundException )
            {
                // A name missing from either table surfaces as InvalidOperationException naming
                // the placeholder.
                throw new InvalidOperationException("Invalid SQL statement parameter: " + argumentName);
            }
        }

        private void ImportCustomerData(XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Only creation or reuse of an existing number is handled; action="update" is rejected
            // outright.
            if (string.Equals(element.GetAttribute("action"), "update", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Update of Customer is not supported.");
            }

            // A number of 0, which is also the default passed for a missing attribute, means the
            // customer is created; any other number is used as an existing customer.
            var number = XmlHelper.GetIntAttribute(element, "number", 0);
            
            if (number == 0)
                number = CreateCustomer(element);

            // Saved whether the customer was created or reused, so later elements can refer to its
            // number by this element's key.
            SaveComponentKey(element, number.ToString());
            if (element.HasAttribute("saveNumber"))
            {
                // The number is also handed to the service agent under the value of the saveNumber
                // attribute.
                ServiceAgent.Current.SaveCustomerNumber(element.GetAttribute("saveNumber"), number.ToString());
            }
        }

        private int CreateCustomer(XmlElement element)
        {
            // Builds the customer from its required Name child, then adds at most one Email,
            // Address and Phone (the first of each that is found) and returns the new customer's
            // id.
            var customerWrapper = _unimicroServer.CreateCustomerWrapper();

            var info = customerWrapper.CreateNewCustomer(XmlHelper.GetChildText(element, "Name", true));
            AddCustomerEmail(customerWrapper, element, info);
            AddCustomerAddress(customerWrapper, element, info);
            AddCustomerPhone(customerWrapper, element, info);
            return info.Id;
        }

        private void AddCustomerEmail(CustomerWrapper customerWrapper, XmlElement element, CustomerInfo info)
        {
            var emailNode = element.SelectSingleNode("Email") as XmlElement;

            if (emailNode != null)
            {
                var id = customerWrapper.CreateNewEmail(
                    info, 
                    (string)emailNode.CreateNavigator().Evaluate("string(text())"),
                    XmlHelper.GetChildText(emailNode, "description", false), 
                    XmlHelper.GetBoolAttribute(emailNode, "default", false));
                // Each created component id is saved under its own element's key attribute, if it
                // has one.
                SaveComponentKey(emailNode, id.ToString(CultureInfo.InvariantCulture));
            }
        }

        private void AddCustomerAddress(CustomerWrapper customerWrapper, XmlElement element, CustomerInfo info)
        {
            var addressNode = element.SelectSingleNode("Address") as XmlElement;

            if (addressNode != null)
            {
                var id = customerWrapper.CreateNewAddress(info,
                    XmlHelper.GetChildText(addressNode, "Adr1", false),
                    XmlHelper.GetChildText(addressNode, "Adr2", false),
                    XmlHelper.GetChildText(addressNode, "Zip", false),
                    XmlHelper.GetChildText(addressNode, "City", false),
                    XmlHelper.GetChildText(addressNode, "Counry", false),
                    XmlHelper.GetChildText(addressNode, "CounryCode", false),
                    XmlHelper.GetBoolAttribute(addressNode, "IsPost", false),
                    XmlHelper.GetBoolAttribute(addressNode, "IsDelivery", false),
                    XmlHelper.GetChildText(addressNode, "Description", false));
                SaveComponentKey(addressNode, id.ToString(CultureInfo.InvariantCulture));
            }
        }

        private void AddCustomerPhone(CustomerWrapper customerWrapper, XmlElement element, CustomerInfo info)
        {
            var phoneNode = element.SelectSingleNode("Phone") as XmlElement;
            if (phoneNode != null)
            {
                var id = customerWrapper.CreateNewPhone(info,
                    XmlHelper.GetChildText(phoneNode, "Number", false),
                    XmlHelper.GetChildText(phoneNode, "Description", false));
                SaveComponentKey(phoneNode, id.ToString(CultureInfo.InvariantCulture));
            }
        }

        private void ImportArticleData(XmlElement element)
        {
            // The key attribute serves as the article number: Create passes it to MakeNew and
            // keeps the number returned, Update finds the existing article by it, and any other
            // action does neither before the properties are set.
            var articleWrapper = _unimicroServer.CreateArticleWrapper();

            string number = XmlHelper.GetAttribute(element, "key");
            ImportAction action = XmlHelper.GetEnumAttribute<ImportAction>(element, "action");
            switch (action)
            {
                case ImportAction.Create:
                    number = articleWrapper.MakeNew(number);
                    break;
                case ImportAction.Update:
                    articleWrapper.SearchByNumber(number);
                    break;
            }
            // Every element child then becomes a property named after that element, with its value
            // typed by GetElementValue.
            SaveComponentKey(element, number);
            foreach (XmlNode childNode in element.ChildNodes)
            {
                var childElement = childNode as XmlElement;

                if (childElement != null)
                {
                    articleWrapper.SetProperty(number, childElement.Name, GetElementValue(childElement));
                }
            }
        }

        private void ImportSalesOrderData(XmlElement element)
        {
            var orderWrapper = _unimicroServer.CreateSalesOrderWrapper();

            // A later SalesOrder in the same document replaces the number of an earlier one.
            _orderNumber = ImportOrder(element, orderWrapper);
            SaveComponentKey(element, _orderNumber);
        }

        private void ImportPurchaseOrderData(XmlElement element)
        {
            // If there was no SalesOrder provided then we will maintain PurchaseOrders
            ImportOrder(element, _unimicroServer.CreatePurchaseOrderWrapper());
            // The result is filled only when no SalesOrder has set it yet; the purchase order's
            // own number is not returned.
            if (_orderNumber == null)
            {
                _orderNumber = @"purchase orders created only";
            }
        }

        private string ImportOrder(XmlElement element, IOrderWrapper orderWrapper)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (orderWrapper == null)
            {
                throw new ArgumentNullException("orderWrapper");
            }

            // The Head child is requested with the required flag set, and each of its element
            // children sets one head field by name.
            var orderHead = XmlHelper.GetChildElement(element, "Head", true);
            foreach (XmlNode childNode in orderHead.ChildNodes)
            {
                var childElement = childNode as XmlElement;
                if (childElement != null)
                {
                    orderWrapper.SetHeadValue(childElement.Name, GetElementValue(childElement));
                }
            }

            // Row numbers start at 1 and rise by one for each Row element, and each number is
            // passed to SetValue after the AddRow call for that row; three Row elements give rows
            // 1, 2 and 3.
            short rowNumber = 1;
            foreach (XmlNode rowNode in element.SelectNodes("Row"))
            {
                var rowElement = rowNode as XmlElement;
                if (rowElement != null)
                {
                    orderWrapper.AddRow();
                    foreach (XmlNode childNode in rowElement.ChildNodes)
                    {
                        var childElement = childNode as XmlElement;
                        if (childElement != null)
                        {
                            orderWrapper.SetValue(childElement.Name, GetElementValue(childElement), rowNumber);
                        }
                    }

                    rowNumber++;
                }
            }
            // Save's result, turned into a string, becomes the order number returned to the
            // caller.
            return orderWrapper.Save().ToString();
        }

        private void SaveKey(XmlElement element)
        {
            // Dictionary.Add throws ArgumentException if the same key was already saved earlier in
            // this import, whether by SaveKey or by a component.
            _keys.Add(
                XmlHelper.GetAttribute(element, "key"),
                XmlHelper.GetAttribute(element, "value"));
        } 

        private void SaveComponentKey(XmlElement element, string value)
        {
            var key = XmlHelper.GetAttribute(element, "key");
            // Elements without a key attribute are not recorded.
            if (key == null)
                return;
            _log.Debug(string.Format("Save key: {0}, value: {1}", key, value));
            _keys.Add(key, value);
        }

        private string GetElementText(XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // A ValueOf child replaces the element's text with a saved key. Example:
            // <CustomerNo><ValueOf key="cust"/></CustomerNo> placed after a Customer with
            // key="cust" yields that customer's number.
            var valueOfNode = element.SelectSingleNode("ValueOf") as XmlElement;
            if (valueOfNode == null)
            {
                return element.InnerText; 
            }

            var key = XmlHelper.GetAttribute(valueOfNode, "key", true);
            // Only keys saved by elements earlier in the document can be found.
            if (!_keys.ContainsKey(key))
            {
                throw new ApplicationException(string.Format("Could not find key '{0}'", key));
            }
            return _keys[key];
        }
  
        private object GetElementValue(XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            string elementText = GetElementText(element);

            // Empty text skips type conversion, so a typed element with no text still yields a
            // string.
            if (string.IsNullOrEmpty(elementText))
            {
                return elementText;
            }

            var typeName = XmlHelper.GetAttribute(element, "type");
            if (string.IsNullOrEmpty(typeName))
            {
                return elementText;
            }

            // The type attribute names a .NET type that Type.GetType loads, throwing when it
            // cannot. Its static Parse(string, IFormatProvider) is then called with the invariant
            // culture, so type="System.Decimal" with text "12.50" gives the decimal 12.50 whatever
            // the machine's culture is.
            Type type = Type.GetType(typeName, true);
            MethodInfo info = type.GetMethod("Parse", new[] { typeof(string), typeof(IFormatProvider) });

            // Types without that Parse overload, such as System.String, are rejected.
            if (info == null)
            {
                throw new ApplicationException(string.Format("Could not parse type '{0}'", typeName));
            }

            return info.Invoke(null, new object[] { elementText, CultureInfo.InvariantCulture });
        }
    }
}
