/*
 * Logs in through a COM login component at construction and keeps the user object that results.
 * Each factory method hands that same user object to a new wrapper. A failed login throws from the
 * constructor, so every wrapper made by an instance shares one logged-in user.
 */
using System;
using log4net;

namespace Selletec.ErpLink.Unimicro
{
    /// <summary>
    /// Wrapper of the uLoginn and UF_userC components
    /// </summary>
    class UnimicroServer
    {
        /// <summary>
        /// Set once by Login and shared by every wrapper this instance creates.
        /// </summary>
        private readonly dynamic _userData;

        public UnimicroServer(short clientId, string userName, string password, short year)
        {
            dynamic component = ComHelper.Create("uLoginnLib.uLoginn");
            _userData = Login(component, clientId, userName, password, year);
        }

        public CustomerWrapper CreateCustomerWrapper()
        {
            return new CustomerWrapper(_userData);
        }

        public DBWrapper GetDbWrapper()
        {
            return new DBWrapper(_userData);
        }

        public ArticleWrapper CreateArticleWrapper()
        {
            return new ArticleWrapper(_userData);
        }

        public SalesOrderWrapper CreateSalesOrderWrapper()
        {
            return new SalesOrderWrapper(_userData);
        }

        public PurchaseOrderWrapper CreatePurchaseOrderWrapper()
        {
            return new PurchaseOrderWrapper(_userData);
        }

        private static dynamic Login(dynamic component, short clientId, string userName, string password, short year)
        {
            // A new user object goes by ref to Loginn with the client, credentials and year, and
            // it is returned only when Loginn reports success.
            dynamic user = ComHelper.Create("UF_userCDLL.UF_userC");
            if (!component.Loginn(ref clientId, ref userName, ref password, ref user, ref year))
            {
                // The message comes from the login component's m_Error.
                throw new Exception((string)component.m_Error);
            }
            return user;
        }
    }
}
