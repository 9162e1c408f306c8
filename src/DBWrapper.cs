namespace Selletec.ErpLink.Unimicro
{
    using System;
    using log4net;

    /// <summary>
    ///     Wrapper for dynamic object of DB
    /// </summary>
    internal class DBWrapper
    {
        /// <summary>
        ///     Logger
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private static readonly ILog _log = LogManager.GetLogger(typeof(DBWrapper));

        /// <summary>
        ///     Dynamic database object taken from the user data
        /// </summary>
        private readonly dynamic _db;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="userData">User Data.</param>
        /// <exception cref="ArgumentNullException">userData is null.</exception>
        public DBWrapper(dynamic userData)
        {
            if (userData == null) throw new ArgumentNullException("userData");

            // Only the user's db object is kept, and every call goes through it.
            _db = userData.db;
        }

        /// <summary>
        /// writeLog false keeps both the SQL and its result out of the log.
        /// </summary>
        public object SelectValue(string sql, string fieldName, object defaultValue, bool writeLog = true)
        {
            if ( string.IsNullOrEmpty(sql) ) throw new ArgumentNullException("sql");

            if ( string.IsNullOrEmpty(fieldName) ) throw new ArgumentNullException("fieldName");

            var result = defaultValue;

            if ( writeLog )
            {
                _log.Debug(string.Format("Execute sql: {0}", sql));
            }

            // result starts as defaultValue and goes by ref as the third argument. The value
            // getSql returns replaces it.
            result = _db.getSql(ref sql, ref fieldName, ref result);

            if ( writeLog )
            {
                // A null result is logged as the text "null".
                _log.Debug(string.Format("Result: {0}",  (result!=null ? result.ToString() : null) ?? "null"));
            }

            return result;
        }

        /// <summary>
        ///     Execute sql
        /// </summary>
        /// <param name="sql">Sql statement for select/update/insert/delete.</param>
        /// <param name="recordsetName">Recordset name.</param>
        /// <returns>True if the statement was executed successfully.</returns>
        public bool Execute(string sql, string recordsetName = null)
        {
            if (string.IsNullOrEmpty(sql))
                throw new ArgumentNullException("sql");

            _log.Debug(string.Format("Execute sql: {0}", sql));

            if (_db.runSql(ref sql, ref recordsetName))
            {
                return true;
            }

            // On failure the code and text are only logged. Callers get false and decide
            // themselves whether to throw.
            short errorCode = _db.m_ErrorCode;
            var error = (string) _db.m_Error;

            _log.Debug(string.Format("ErrorCode: {0} Error: {1} ", errorCode, error));

            return false;
        }
    }
}
