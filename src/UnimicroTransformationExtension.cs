using System;

namespace Selletec.ErpLink.Unimicro
{
    /// <summary>
    /// Xslt extensions.
    /// </summary>
    public class UnimicroTransformationExtension
    {
        private DBWrapper _db;

        /// <summary>
        /// Internal, so only this assembly can create the extension.
        /// </summary>
        internal UnimicroTransformationExtension(DBWrapper db)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            _db = db;
        }


        /// <summary>
        /// Selects a field value from the query result.
        /// </summary>
        /// <param name="sql">Sql query.</param>
        /// <param name="field">Field name.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Value of field or default value.</returns>
        public string Select(string sql, string field, string defaultValue)
        {
            // Passes null as the default, so a missing value maps to defaultValue here.
            object value = _db.SelectValue(sql, field, null, true);
            return value == null ? defaultValue : value.ToString(); 
        }

        public bool Execute(string sql, string recordsetName)
        {
            // Returns the result of DBWrapper.Execute unchanged.
            return _db.Execute(sql, recordsetName);
        }
    }
}
