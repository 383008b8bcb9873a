using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using Torvoza.Common;
using Torvoza.Core;

namespace Torvoza.Fgs.Agent
{
    /// <summary>The data service of the channel accounts and their terminals, on PostgreSQL.</summary>
    public static class KuaiQianPayTerminalManager
    {
        const string PartnerTable = "CustomerKuaiQianPayPartner";
        const string TerminalTable = "KuaiQianPayTerminalInfo";
        const string UserCustomers = " WHERE p.\"Customer_ID\" IN (SELECT \"Customer_ID\" FROM \"UserCustomer\" WHERE \"UserNo\" = @user) ORDER BY ";

        /// <summary>The database columns of each table that Save writes, key columns first.</summary>
        static readonly Dictionary<string, string[]> TableColumns = new Dictionary<string, string[]>
        {
            { PartnerTable, new[] { "Customer_ID", "VendorMemberCode", "MemberCode", "MerchantId", "Customer_CertificateFileName", "Customer_CertificateAlias",
                "Customer_CertificatePwd", "KuaiQian_CertificateFileName", "SSL_CertificateFileName", "SSL_CertificateFileAlias" } },
            { TerminalTable, new[] { "Customer_ID", "MachineID", "TerminalCode" } },
        };
        static readonly Dictionary<string, int> KeyCount = new Dictionary<string, int> { { PartnerTable, 1 }, { TerminalTable, 2 } };

        /// <summary>The channel accounts and terminals of the customers of the user in the UserNo row.</summary>
        public static DataSet Find(DataSet ds)
        {
            string user = ds.Tables[0].Rows[0]["UserNo"].ConvertToString();
            var result = new DataSet();
            result.Tables.Add(Database.Query(PartnerTable, "SELECT p.\"Customer_ID\", c.\"Abbrev\", p.\"VendorMemberCode\", p.\"MemberCode\", p.\"MerchantId\", "
                + "p.\"Customer_CertificateFileName\", p.\"Customer_CertificateAlias\", p.\"Customer_CertificatePwd\", p.\"KuaiQian_CertificateFileName\", "
                + "p.\"SSL_CertificateFileName\", p.\"SSL_CertificateFileAlias\" FROM \"CustomerKuaiQianPayPartner\" p "
                + "LEFT JOIN \"Customer\" c ON c.\"Customer_ID\" = p.\"Customer_ID\"" + UserCustomers + "p.\"Customer_ID\"",
                new NpgsqlParameter("user", user)));
            result.Tables.Add(Database.Query(TerminalTable, "SELECT p.\"Customer_ID\", p.\"MachineID\", p.\"TerminalCode\" FROM \"KuaiQianPayTerminalInfo\" p"
                + UserCustomers + "p.\"Customer_ID\", p.\"MachineID\"", new NpgsqlParameter("user", user)));
            return result;
        }

        /// <summary>
        /// Writes the changed rows of the tables it knows, in one transaction: deleted rows by their
        /// original key, modified rows by their original key, added rows by their key when it is
        /// there already, else inserted. Only the table's database columns are written.
        /// </summary>
        public static void Save(DataSet ds)
        {
            using (var connection = Database.Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (DataTable table in ds.Tables)
                {
                    if (!TableColumns.TryGetValue(table.TableName, out string[] all))
                        continue;
                    string name = "\"" + table.TableName + "\"";
                    string[] keys = all.Take(KeyCount[table.TableName]).ToArray();
                    string[] columns = all.Where(table.Columns.Contains).ToArray();
                    string where = " WHERE " + string.Join(" AND ", keys.Select((c, i) => "\"" + c + "\" = @k" + i));
                    string update = "UPDATE " + name + " SET " + string.Join(", ", columns.Select((c, i) => "\"" + c + "\" = @v" + i)) + where;
                    string insert = "INSERT INTO " + name + " (\"" + string.Join("\", \"", columns) + "\") VALUES ("
                        + string.Join(", ", columns.Select((c, i) => "@v" + i)) + ")";
                    foreach (DataRow row in table.Rows.Cast<DataRow>().OrderBy(r => r.RowState != DataRowState.Deleted))
                    {
                        if (row.RowState == DataRowState.Deleted)
                            Execute(connection, "DELETE FROM " + name + where, row, new string[0], keys, DataRowVersion.Original);
                        else if (row.RowState == DataRowState.Modified)
                            Execute(connection, update, row, columns, keys, DataRowVersion.Original);
                        else if (row.RowState == DataRowState.Added && Execute(connection, update, row, columns, keys, DataRowVersion.Current) == 0)
                            Execute(connection, insert, row, columns, keys, DataRowVersion.Current);
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// The rows that may not be imported, with every input column and ErrorData: a channel the
        /// user may not use, or a terminal whose channel has no saved account.
        /// </summary>
        public static DataSet CheckImportData(DataSet ds)
        {
            DataTable input = ds.Tables[0];
            DataTable rejected = input.Clone();
            rejected.Columns.Add("ErrorData");
            var allowed = Ids(BusinessCommon.GetCustomerList(GlobalObject.UserID, true));
            var accounts = Ids(Database.Query(PartnerTable, "SELECT \"Customer_ID\" FROM \"CustomerKuaiQianPayPartner\""));
            foreach (DataRow row in input.Rows)
            {
                string code = row["Customer_ID"].ConvertToString();
                string error = !allowed.Contains(code) ? "渠道编号不存在"
                    : input.TableName == TerminalTable && !accounts.Contains(code) ? "渠道账户信息不存在" : null;
                if (error != null)
                    rejected.Rows.Add(row.ItemArray)["ErrorData"] = error;
            }
            var result = new DataSet();
            result.Tables.Add(rejected);
            return result;
        }

        static HashSet<string> Ids(DataTable table)
        {
            return new HashSet<string>(table.AsEnumerable().Select(r => r["Customer_ID"].ConvertToString()));
        }

        static int Execute(NpgsqlConnection connection, string sql, DataRow row, string[] columns, string[] keys, DataRowVersion keyVersion)
        {
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < columns.Length; i++)
                    command.Parameters.AddWithValue("v" + i, row[columns[i]]);
                for (int i = 0; i < keys.Length; i++)
                    command.Parameters.AddWithValue("k" + i, row[keys[i], keyVersion]);
                return command.ExecuteNonQuery();
            }
        }
    }
}
