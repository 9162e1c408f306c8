using System;
using log4net;

namespace Selletec.ErpLink.Unimicro
{
    internal class CustomerWrapper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CustomerWrapper));
        /// <summary>
        /// Late-bound COM object created once per wrapper by Init and shared by every method below,
        /// so each member call is resolved at run time.
        /// </summary>
        private readonly dynamic _component;

        /// <summary>
        /// A null user is rejected here because Init attaches it to the component before any other
        /// call can run.
        /// </summary>
        public CustomerWrapper(dynamic user)
        {
            if (user == null) throw new ArgumentNullException("user");
            _component = Init(user);
        }

        /// <summary>
        /// customerId, intresse and neId start at zero only because they go to the component by
        /// reference; the returned value becomes the customer id and whatever the component writes
        /// into neId becomes the result's name id.
        /// </summary>
        public CustomerInfo CreateNewCustomer(string name)
        {
            int customerId = 0;
            int neId = 0;
            int intresse = 0;

            _log.Debug("CreateNewCustomer( ... )");
            return new CustomerInfo((int)_component.CreateNewCustomer(ref name, ref customerId, ref intresse, ref neId), neId);
        }

        public CustomerInfo GetCustomerInfo(int customerId)
        {
            _log.Debug("GetCustomerInfo( ... )");

            // customerId is passed by ref, so any value the component writes back is the id stored
            // in the result.
            int neId = _component.GetCustomerNameID(ref customerId);

            return new CustomerInfo(customerId, neId);
        }

        /// <summary>
        /// NameId is copied to a local because a property cannot be passed by ref, which also keeps
        /// customerInfo unchanged by the call.
        /// </summary>
        public int CreateNewPhone(CustomerInfo customerInfo, string phoneNumber, string description)
        {
            if (customerInfo == null) throw new ArgumentNullException("customerInfo");
            int neId = customerInfo.NameId;

            _log.Debug("CreateNewPhone( ... )");
            return _component.CreateNewPhone(ref neId, ref phoneNumber, ref description);
        }

        /// <summary>
        /// Uses the same NameId copy as CreateNewPhone and passes the component's return value back
        /// unchanged.
        /// </summary>
        public int CreateNewAddress(CustomerInfo customerInfo, string adr1, string adr2, string pcode, string city, string country, string countrycode, bool IsPost, bool IsDelivery, string description)
        {
            if (customerInfo == null) throw new ArgumentNullException("customerInfo");
            int neId = customerInfo.NameId;

            _log.Debug("CreateNewAddress( ... )");
            return _component.CreateNewAddress(ref neId, ref adr1, ref adr2, ref pcode, ref city, ref country, ref countrycode, ref IsPost, ref IsDelivery, ref description);
        }

        /// <summary>
        /// Follows the same pattern as CreateNewAddress but writes no debug log entry.
        /// </summary>
        public int CreateNewEmail(CustomerInfo customerInfo, string Email, string description, bool IsDefault)
        {
            if (customerInfo == null) throw new ArgumentNullException("customerInfo");
            int neId = customerInfo.NameId;

            return _component.CreateNewEmail(ref neId, ref Email, ref description, ref IsDefault);
        }

        private static dynamic Init(dynamic user)
        {
            dynamic component = ComHelper.Create("uf_DebitorLib.uf_Debitor");
            // Sets the user on the component's us member right after creation, before the wrapper
            // uses it.
            component.us = user;
            return component;
        }

    }


}
