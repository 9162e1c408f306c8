/*
 * Adapts an order COM component created through ComHelper.Create to IOrderWrapper, and logs each
 * call at debug level. The constructor sets the component up with a user object from a login.
 * Callers then set head values, add rows and set row values, and finally call Save. Save turns a
 * failure into an exception that carries the component's error text.
 */
using System;
using log4net;

namespace Selletec.ErpLink.Unimicro
{
    internal class SalesOrderWrapper : IOrderWrapper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SalesOrderWrapper));

        private readonly dynamic _component;

        public SalesOrderWrapper(dynamic user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            // Init throws if Setup fails, so a constructed wrapper always holds a set-up
            // component.
            _component = Init(user);
        }
        #region IOrderWrapper members

        public void SetHeadValue(string field, object value)
        {
            _log.Debug(string.Format("SetHeadValue( {0}, '{1}' )", field, value));
            // Arguments are passed by ref to match the component's method signature, and any
            // change it makes to them stays local.
            _component.SetHeadValue(ref field, ref value);
        }

        public void SetValue(string field, object value, short row)
        {
            _log.Debug(string.Format("SetValue( {0}, '{1}', {2} )", field, value, row));
            _component.SetValue(ref field, ref value, ref row);
        }

        public int? Save()
        {
            _log.Debug("Save");
            // Save signals failure by returning false, and the text in m_error becomes the
            // exception message.
            if (!_component.Save())
            {
                throw new Exception((string)_component.m_error);
            }
            // The component's ordrenr is read only after a successful save and is converted to
            // int? at run time.
            return _component.ordrenr;
        }

        public void AddRow()
        {
            _log.Debug("AddRow");
            _component.AddRow();
        }

        #endregion

        /// <summary>
        /// Instantiates COM object
        /// </summary>
        /// <param name="user">User data</param>
        /// <returns></returns>
        private static dynamic Init(dynamic user)
        {
            dynamic component = ComHelper.Create("uf_FaktLib.uf_Ordre");
            if (!component.Setup(ref user))
            {
                throw new Exception((string)component.m_error);
            }
            return component;
        }
    }
}
