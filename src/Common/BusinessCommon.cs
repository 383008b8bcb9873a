using System.Configuration;
using System.Data;
using System.Windows.Forms;
using Npgsql;
using Torvoza.Core;

namespace Torvoza.Common
{
    public static class BusinessCommon
    {
        public static void ShowMessage(string text)
        {
            MessageBox.Show(text);
        }

        public static void ShowMessage(string text, string caption)
        {
            MessageBox.Show(text, caption);
        }

        /// <summary>Customer_ID, Abbrev, Customer_Na of the customers; onlyAllowed: only those the user may use.</summary>
        public static DataTable GetCustomerList(string userId, bool onlyAllowed)
        {
            return Database.Query("Customer",
                "SELECT \"Customer_ID\", \"Abbrev\", \"Customer_Na\" FROM \"Customer\" WHERE NOT @only OR \"Customer_ID\" IN "
                + "(SELECT \"Customer_ID\" FROM \"UserCustomer\" WHERE \"UserNo\" = @user) ORDER BY \"Customer_ID\"",
                new NpgsqlParameter("only", onlyAllowed), new NpgsqlParameter("user", userId));
        }

        /// <summary>Writes an operation-log row with the signed-in user and the time.</summary>
        public static void RecordOperateLogData(short editStatus, string moduleFile, string moduleName, string operation, string keyValue, string remark)
        {
            using (var connection = Database.Open())
            using (var command = new NpgsqlCommand("INSERT INTO \"OperateLog\" (\"UserNo\", \"OperateTime\", \"EditStatus\", \"ModuleFile\", "
                + "\"ModuleName\", \"Operation\", \"KeyValue\", \"Remark\") VALUES (@user, now(), @status, @file, @name, @operation, @key, @remark)", connection))
            {
                command.Parameters.AddWithValue("user", GlobalObject.UserID);
                command.Parameters.AddWithValue("status", editStatus);
                command.Parameters.AddWithValue("file", moduleFile);
                command.Parameters.AddWithValue("name", moduleName);
                command.Parameters.AddWithValue("operation", operation);
                command.Parameters.AddWithValue("key", keyValue);
                command.Parameters.AddWithValue("remark", remark);
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>The PostgreSQL database named by the "Eip" connection string in App.config.</summary>
    internal static class Database
    {
        internal static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Eip"].ConnectionString);
            connection.Open();
            return connection;
        }

        internal static DataTable Query(string tableName, string sql, params NpgsqlParameter[] parameters)
        {
            var table = new DataTable(tableName);
            using (var connection = Open())
            using (var adapter = new NpgsqlDataAdapter(sql, connection))
            {
                adapter.SelectCommand.Parameters.AddRange(parameters);
                adapter.Fill(table);
            }
            return table;
        }
    }
}
