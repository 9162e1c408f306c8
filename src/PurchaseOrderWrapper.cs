namespace Selletec.ErpLink.Unimicro
{
    using System;
    using log4net;

    /// <summary>
    ///     Purchase Order COM object wrapper
    /// </summary>
    internal class PurchaseOrderWrapper : IOrderWrapper
    {
        /// <summary>
        ///     Logger
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private static readonly ILog _log = LogManager.GetLogger(typeof(PurchaseOrderWrapper));

        /// <summary>
        ///     Dynamic object of COM object 'uf_BestLib.uf_Best'
        /// </summary>
        private readonly dynamic _component;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="user">User data</param>
        public PurchaseOrderWrapper(object user)
        {
            // Construction throws if Setup fails, so no wrapper holds a component that was not set
            // up.
            _component = Init(user);
        }

        /// <summary>
        ///     Set a field of head value
        /// </summary>
        /// <param name="field">field name</param>
        /// <param name="value">value</param>
        public void SetHeadValue(string field, object value)
        {
            _log.Debug(string.Format("SetHeadValue( {0}, '{1}' )", field, value));

            // Arguments go by reference because the COM method is called that way; any change it
            // makes lands only in these locals and never reaches the caller.
            _component.SetHeadValue(ref field, ref value);
        }

        /// <summary>
        ///     Save
        /// </summary>
        public int? Save()
        {
            _log.Debug("Save");

            // Success always yields null, so callers never receive a row count or id from this
            // method.
            if ( (bool)_component.Save() )
            {
                return null;
            }

            // m_error is read only after a failed Save and becomes the exception message.
            var error = (string)_component.m_error;

            throw new Exception(error);
        }

        /// <summary>
        ///     Set a field value for an order entry
        /// </summary>
        /// <param name="field">field name</param>
        /// <param name="value">value</param>
        /// <param name="row">row no of order entry</param>
        public void SetValue(string field, object value, short row)
        {
            _log.Debug(string.Format("SetValue( {0}, '{1}', {2} )", field, value, row));
            // Row stays a short when passed by reference, because the dynamic call sends exactly
            // this type.
            _component.SetValue(ref field, ref value, ref row);
        }

        /// <summary>
        ///     Add a new order entry row
        /// </summary>
        public void AddRow()
        {
            _log.Debug("AddRow" );
            _component.AddRow();
        }

        /// <summary>
        ///     Instantiates COM object
        /// </summary>
        /// <param name="user">user</param>
        /// <returns>The dynamic object</returns>
        /// <exception cref="Exception">Setup error</exception>
        private static dynamic Init(object user)
        {
            //Create COM object
            dynamic obj = ComHelper.Create("uf_BestLib.uf_Best");


            //Setup
            if (obj.Setup(ref user))
            {
                return obj;
            }            

            var error = (string) obj.m_error;            
            throw new Exception(error);
        }
    }
}
