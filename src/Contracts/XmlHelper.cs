/*
 * Reads values from order XML with an explicit required flag. A missing required element or
 * attribute throws an ApplicationException that names it, while a missing optional one gives null
 * or a default. The int, bool and enum helpers build on GetAttribute and parse with XmlConvert or
 * Enum.Parse.
 */
using System;
using System.Xml;

namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// Reads elements and attributes of order documents.
    /// </summary>
    public static class XmlHelper
    {
        public static XmlElement GetChildElement(XmlElement element, string name, bool required)
        {
            if (element == null) throw new ArgumentNullException("element");

            // The indexer returns only the first direct child element with that name, so deeper or
            // later duplicates are ignored.
            var child = element[name];
            if (child == null && required)
            {
                throw new ApplicationException(string.Format("Could not find element '{0}' in '{1}'", name, element.Name));
            }

            return child;
        }

        public static string GetChildText(XmlElement element, string name, bool required)
        {
            var child = GetChildElement(element, name, required);
            return child == null ? null : child.InnerText;
        }

        public static string GetAttribute(XmlElement element, string name, bool required = false)
        {
            if (element == null) throw new ArgumentNullException("element");

            // HasAttribute is checked first because GetAttribute returns an empty string for a
            // missing attribute, which would skip the required check.
            if (element.HasAttribute(name))
            {
                return element.GetAttribute(name);
            }

            if (required)
            {
                throw new ApplicationException(string.Format("Could not find attribute '{0}' of '{1}'", name, element.Name));
            }

            return null;
        }

        public static int GetIntAttribute(XmlElement element, string name, int defaultValue)
        {
            var value = GetAttribute(element, name);
            // A missing attribute gives the default, and a present value is parsed strictly, e.g.
            // "42" gives 42 while "4.2" throws FormatException.
            return value == null ? defaultValue : XmlConvert.ToInt32(value);
        }

        public static bool GetBoolAttribute(XmlElement element, string name, bool defaultValue)
        {
            var value = GetAttribute(element, name);
            return value == null ? defaultValue : XmlConvert.ToBoolean(value);
        }

        public static T GetEnumAttribute<T>(XmlElement element, string name) where T : struct
        {
            // The attribute is always required and matched ignoring case, e.g. "unimicro" parses
            // to ImportProgram.Unimicro.
            return (T)Enum.Parse(typeof(T), GetAttribute(element, name, true), true);
        }
    }
}
