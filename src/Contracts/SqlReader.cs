using System;
using System.Data.Odbc;

namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// Reads query results straight from an ODBC data source.
    /// </summary>
    public class SqlReader
    {
        private readonly string _connectionString;

        public SqlReader(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentNullException("connectionString");

            _connectionString = connectionString;
        }

        /// <summary>
        /// Value of the column in the first row, or null when there is no row.
        /// </summary>
        public string Read(string query, string column)
        {
            using (var connection = new OdbcConnection(_connectionString))
            using (var command = new OdbcCommand(query, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    return reader.Read() ? Convert.ToString(reader[column]) : null;
                }
            }
        }
    }
}
