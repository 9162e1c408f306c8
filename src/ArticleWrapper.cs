/*
 * Wraps a late-bound article component that ComHelper creates and the constructor binds to the
 * given user. MakeNew, SetProperty and SearchByNumber all work on that one shared instance. Its
 * current record acts as a cursor, and SearchByNumber leaves the cursor on the matching article.
 * Each call is logged at debug level.
 */
using log4net;
using System;
using System.Reflection;

namespace Selletec.ErpLink.Unimicro
{
    internal class ArticleWrapper
    {
        private readonly dynamic _component;

        public ArticleWrapper(object user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            _component = Init(user);
        }

        public string MakeNew(string number)
        {
            _log.Debug(string.Format("MakeNew( '{0}' )", number));
            // The component takes the number by reference, so the number is held in an object
            // local, and the call's result is turned into a string.
            object newNumber = number;
            return _component.MakeNew(ref newNumber).ToString();
        }

        public void SetProperty(string articleNo, string property, object value)
        {
            _log.Debug(string.Format("SetProperty( {0}, '{1}', {2}", articleNo, property, value));

            object[] propertyArguments = { articleNo, property, value };
            // These modifiers make InvokeMember pass all three arguments by reference.
            var parameterModifiers = new[] { new ParameterModifier(3) { [0] = true, [1] = true, [2] = true } };
            if (!(bool)_component.GetType().InvokeMember("SetProperty",
                                                      BindingFlags.InvokeMethod,
                                                      null,
                                                      _component,
                                                      propertyArguments,
                                                      parameterModifiers,
                                                      null, null))
            {
                // A false result is thrown with the component's m_error text as the message.
                throw new Exception(_component.m_error);
            }
        }

        public void SearchByNumber(string articleNo)
        {
            if (string.IsNullOrEmpty(articleNo)) { throw new ArgumentNullException("articleNo"); }
            _log.Debug(string.Format("Search by number:{0}", articleNo));
            // Scans linearly from the first record; the cursor stays on the match, or at Eof when
            // nothing matches.
            _component.MoveFirst();
            while (!_component.Eof)
            {
                string currentNo = _component.GetArticleNo();
                // Stored numbers are trimmed and compared ignoring case, so 'ab1 ' matches 'AB1'.
                if (articleNo.Equals(currentNo.Trim(), StringComparison.OrdinalIgnoreCase)) { return; }
                _component.MoveNext();
            }
            throw new ApplicationException(string.Format("Article with number '{0}' not found", articleNo));
        }

        private static dynamic Init(object user)
        {
            dynamic component = ComHelper.Create("uf_VareLib.uf_Vare");
            component.us = user;
            return component;
        }

        private static readonly ILog _log = LogManager.GetLogger(typeof(ArticleWrapper));
    }
}
