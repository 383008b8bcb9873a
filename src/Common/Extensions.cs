using System.Data;

namespace Torvoza.Common
{
    public static class Extensions
    {
        /// <summary>The value as text; "" for null and DBNull. Also used on NPOI cells.</summary>
        public static string ConvertToString(this object value)
        {
            return value == null || value is System.DBNull ? "" : value.ToString();
        }

        public static int ConvertToInt(this object value)
        {
            int.TryParse(value.ConvertToString(), out int result);
            return result;
        }

        /// <summary>A new DataSet holding a copy of the table, row states kept.</summary>
        public static DataSet GetDataTableDataSet(this DataTable table)
        {
            var ds = new DataSet();
            ds.Tables.Add(table.Copy());
            return ds;
        }
    }
}
