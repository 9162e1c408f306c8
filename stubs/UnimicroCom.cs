// Stand-in for Unimicro's COM API (uLoginn, UF_userC and its db, uf_Debitor, uf_Vare, uf_Ordre, uf_Best):
// one class per ProgID with only the members that the connector's wrappers call. What they create or save
// goes into plain tables of the company database, reached by ODBC: the connection string comes from the
// environment variable UNIMICRO_DB, else "Driver=SQLite3;Database=unimicro.db".
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;

namespace uLoginnLib
{
    public class uLoginn
    {
        public string m_Error { get; private set; }

        public bool Loginn(ref short clientId, ref string userName, ref string password, ref object user, ref short year)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                m_Error = "Login failed: login and password are required";
                return false;
            }

            ((UF_userCDLL.UF_userC)user).db = new UF_userCDLL.Db(Environment.GetEnvironmentVariable("UNIMICRO_DB") ?? "Driver=SQLite3;Database=unimicro.db");
            return true;
        }
    }
}

namespace UF_userCDLL
{
    public class UF_userC
    {
        public Db db { get; set; }
    }

    /// <summary>The company database of a logged-in user.</summary>
    public class Db
    {
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS names (id INTEGER PRIMARY KEY, name TEXT);
CREATE TABLE IF NOT EXISTS customers (id INTEGER PRIMARY KEY, name_id INTEGER, name TEXT);
CREATE TABLE IF NOT EXISTS addresses (id INTEGER PRIMARY KEY, name_id INTEGER, adr1 TEXT, adr2 TEXT, pcode TEXT, city TEXT, country TEXT, countrycode TEXT, is_post INTEGER, is_delivery INTEGER, description TEXT);
CREATE TABLE IF NOT EXISTS phones (id INTEGER PRIMARY KEY, name_id INTEGER, number TEXT, description TEXT);
CREATE TABLE IF NOT EXISTS emails (id INTEGER PRIMARY KEY, name_id INTEGER, email TEXT, description TEXT, is_default INTEGER);
CREATE TABLE IF NOT EXISTS articles (id INTEGER PRIMARY KEY, number TEXT UNIQUE);
CREATE TABLE IF NOT EXISTS article_properties (number TEXT, name TEXT, value TEXT, PRIMARY KEY (number, name));
CREATE TABLE IF NOT EXISTS sales_orders (number INTEGER PRIMARY KEY);
CREATE TABLE IF NOT EXISTS sales_order_values (order_number INTEGER, row INTEGER, field TEXT, value TEXT);
CREATE TABLE IF NOT EXISTS purchase_orders (number INTEGER PRIMARY KEY);
CREATE TABLE IF NOT EXISTS purchase_order_values (order_number INTEGER, row INTEGER, field TEXT, value TEXT);";

        private readonly string _connectionString;

        public Db(string connectionString)
        {
            _connectionString = connectionString;
            foreach (var statement in Schema.Split(';'))
            {
                if (statement.Trim().Length > 0) Execute(statement);
            }
        }

        public short m_ErrorCode { get; private set; }

        public string m_Error { get; private set; }

        public object getSql(ref string sql, ref string fieldName, ref object defaultValue)
        {
            using (var connection = Open())
            using (var reader = new OdbcCommand(sql, connection).ExecuteReader())
            {
                return reader.Read() && !reader.IsDBNull(reader.GetOrdinal(fieldName)) ? reader[fieldName] : defaultValue;
            }
        }

        public bool runSql(ref string sql, ref string recordsetName)
        {
            try
            {
                Execute(sql);
                return true;
            }
            catch (OdbcException e)
            {
                m_ErrorCode = (short)e.Errors[0].NativeError;
                m_Error = e.Message;
                return false;
            }
        }

        /// <summary>Runs a statement with ? parameters; returns the id of the row it inserted, if any.</summary>
        internal int Execute(string sql, params object[] values)
        {
            using (var connection = Open())
            {
                Command(connection, sql, values).ExecuteNonQuery();
                return Convert.ToInt32(new OdbcCommand("SELECT last_insert_rowid()", connection).ExecuteScalar());
            }
        }

        internal List<string> Read(string sql, params object[] values)
        {
            var result = new List<string>();
            using (var connection = Open())
            using (var reader = Command(connection, sql, values).ExecuteReader())
            {
                while (reader.Read()) result.Add(reader.GetString(0));
            }

            return result;
        }

        private static OdbcCommand Command(OdbcConnection connection, string sql, object[] values)
        {
            var command = new OdbcCommand(sql, connection);
            foreach (var value in values)
            {
                command.Parameters.AddWithValue("p", value == null ? DBNull.Value : value is bool ? (object)((bool)value ? 1 : 0) : Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            return command;
        }

        private OdbcConnection Open()
        {
            var connection = new OdbcConnection(_connectionString);
            connection.Open();
            return connection;
        }
    }
}

namespace uf_DebitorLib
{
    public class uf_Debitor
    {
        public object us { get; set; }

        private UF_userCDLL.Db Db
        {
            get { return ((UF_userCDLL.UF_userC)us).db; }
        }

        /// <summary>Creates the customer's name, to which phones, addresses and e-mails belong, then the customer.</summary>
        public int CreateNewCustomer(ref string name, ref int customerId, ref int intresse, ref int neId)
        {
            neId = Db.Execute("INSERT INTO names (name) VALUES (?)", name);
            customerId = Db.Execute("INSERT INTO customers (name_id, name) VALUES (?, ?)", neId, name);
            return customerId;
        }

        public int GetCustomerNameID(ref int customerId)
        {
            return int.Parse(Db.Read("SELECT CAST(name_id AS TEXT) FROM customers WHERE id = ?", customerId)[0]);
        }

        public int CreateNewPhone(ref int neId, ref string phoneNumber, ref string description)
        {
            return Db.Execute("INSERT INTO phones (name_id, number, description) VALUES (?, ?, ?)", neId, phoneNumber, description);
        }

        public int CreateNewAddress(ref int neId, ref string adr1, ref string adr2, ref string pcode, ref string city, ref string country, ref string countrycode,
            ref bool isPost, ref bool isDelivery, ref string description)
        {
            return Db.Execute("INSERT INTO addresses (name_id, adr1, adr2, pcode, city, country, countrycode, is_post, is_delivery, description) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                neId, adr1, adr2, pcode, city, country, countrycode, isPost, isDelivery, description);
        }

        public int CreateNewEmail(ref int neId, ref string email, ref string description, ref bool isDefault)
        {
            return Db.Execute("INSERT INTO emails (name_id, email, description, is_default) VALUES (?, ?, ?, ?)", neId, email, description, isDefault);
        }
    }
}

namespace uf_VareLib
{
    public class uf_Vare
    {
        private List<string> _numbers = new List<string>();
        private int _position;

        public object us { get; set; }

        public string m_error { get; private set; }

        public bool Eof
        {
            get { return _position >= _numbers.Count; }
        }

        private UF_userCDLL.Db Db
        {
            get { return ((UF_userCDLL.UF_userC)us).db; }
        }

        /// <summary>Creates an article; when its number is not given or already taken, it gets its id as number.</summary>
        public object MakeNew(ref object number)
        {
            var requested = Convert.ToString(number, CultureInfo.InvariantCulture);
            var taken = Db.Read("SELECT number FROM articles WHERE number = ?", requested).Count > 0;
            var id = Db.Execute("INSERT INTO articles (number) VALUES (NULL)");
            number = string.IsNullOrEmpty(requested) || taken ? id.ToString(CultureInfo.InvariantCulture) : requested;
            Db.Execute("UPDATE articles SET number = ? WHERE id = ?", number, id);
            return number;
        }

        public bool SetProperty(ref string articleNo, ref string property, ref object value)
        {
            if (Db.Read("SELECT number FROM articles WHERE number = ?", articleNo).Count == 0)
            {
                m_error = string.Format("Article '{0}' does not exist", articleNo);
                return false;
            }

            Db.Execute("INSERT OR REPLACE INTO article_properties (number, name, value) VALUES (?, ?, ?)", articleNo, property, value);
            return true;
        }

        public void MoveFirst()
        {
            _numbers = Db.Read("SELECT number FROM articles ORDER BY id");
            _position = 0;
        }

        public void MoveNext()
        {
            _position++;
        }

        public string GetArticleNo()
        {
            return _numbers[_position];
        }
    }
}

namespace uf_FaktLib
{
    /// <summary>Sales order: head and row values are kept until Save, which gives the order its number.</summary>
    public class uf_Ordre
    {
        private readonly string _table;
        private readonly List<object[]> _values = new List<object[]>();
        private object _user;

        public uf_Ordre() : this("sales_order")
        {
        }

        protected uf_Ordre(string table)
        {
            _table = table;
        }

        public int ordrenr { get; private set; }

        public string m_error { get; private set; }

        public bool Setup(ref object user)
        {
            _user = user;
            return true;
        }

        public void SetHeadValue(ref string field, ref object value)
        {
            _values.Add(new[] { 0, field, value });
        }

        public void AddRow()
        {
        }

        public void SetValue(ref string field, ref object value, ref short row)
        {
            _values.Add(new[] { row, field, value });
        }

        public bool Save()
        {
            var db = ((UF_userCDLL.UF_userC)_user).db;
            try
            {
                ordrenr = db.Execute(string.Format("INSERT INTO {0}s DEFAULT VALUES", _table));
                foreach (var value in _values)
                {
                    db.Execute(string.Format("INSERT INTO {0}_values (order_number, row, field, value) VALUES (?, ?, ?, ?)", _table), ordrenr, value[0], value[1], value[2]);
                }

                return true;
            }
            catch (OdbcException e)
            {
                m_error = e.Message;
                return false;
            }
        }
    }
}

namespace uf_BestLib
{
    /// <summary>Purchase order: the same as a sales order, in tables of its own.</summary>
    public class uf_Best : uf_FaktLib.uf_Ordre
    {
        public uf_Best() : base("purchase_order")
        {
        }
    }
}
