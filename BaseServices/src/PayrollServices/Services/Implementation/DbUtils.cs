/*
 * Static helpers that run SQL on a connection the caller supplies and keeps ownership of.
 * ExecuteSql turns any failure into FAILED_RS. GetRecordCount and GetColumnFromColumn build a
 * SELECT whose WHERE clause ANDs equality tests from parallel arrays of field names and values.
 * The values are bound as @p0, @p1 and so on by the private GetQueryResults overload, while the
 * table and field names go into the SQL text exactly as given.
 */
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System;
using System.Linq;

namespace PayrollServices.Services.Implementation
{
    public class DbUtils
    {
        /// <summary>
        /// Chosen to differ from -1, which ExecuteNonQuery itself returns for statements that are
        /// not INSERT, UPDATE or DELETE.
        /// </summary>
        public const int FAILED_RS = -1023;

        /// <summary>
        /// Needs an open connection. Any exception, including a closed connection, is swallowed and
        /// reported as FAILED_RS.
        /// </summary>
        public static int ExecuteSql(SqlConnection connection, string cmdText)
        {
            try
            {
                using (SqlCommand command = new SqlCommand(cmdText, connection))
                {
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                return FAILED_RS;
            }
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens a closed connection and closes it again afterwards, so this
        /// works on both open and closed connections.
        /// </summary>
        public static DataTable GetQueryResults(SqlConnection connection, string query)
        {
            using SqlDataAdapter adapter = new SqlDataAdapter(query, connection);
            DataTable dt = new DataTable();
            adapter.Fill(dt);
            return dt;
        }

        private static DataTable GetQueryResults(SqlConnection connection, string query, object[] fieldValues)
        {
            using SqlCommand command = new SqlCommand(query, connection);
            // A null array adds no parameters, which fits calls where fieldNames is null and the
            // query has no WHERE clause.
            for (int i = 0; fieldValues != null && i < fieldValues.Length; i++)
            {
                // Null becomes DBNull, but "column = @pN" with NULL never matches under default
                // ANSI_NULLS, so a null value filters out every row.
                command.Parameters.AddWithValue("@p" + i, fieldValues[i] ?? DBNull.Value);
            }
            using SqlDataAdapter adapter = new SqlDataAdapter(command);
            DataTable dt = new DataTable();
            adapter.Fill(dt);
            return dt;
        }

        public static int GetRecordCount(SqlConnection connection, string table, string[] fieldNames, object[] fieldValues)
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("SELECT COUNT(*) FROM {0}", table));

            if (fieldNames != null)
            {
                sb.Append(" WHERE ");
                if (fieldValues == null)
                {
                    return -1;
                }
                var count = fieldNames.Length;
                if (count != fieldValues.Length)
                {
                    return -1;
                }

                for (int i = 0; i < count; i++)
                {
                    if (i == (count - 1))
                    {
                        sb.Append(string.Format("({0} = @p{1})", fieldNames[i], i));
                    }
                    else
                    {
                        sb.Append(string.Format("({0} = @p{1}) AND ", fieldNames[i], i));
                    }
                }
            }

            var result = GetQueryResults(connection, sb.ToString(), fieldValues);
            // COUNT(*) always yields one int row, so the cast and the Rows[0] access hold.
            return (int)result.Rows[0].ItemArray[0];
        }

        /// <summary>
        /// Returns a boxed -1 for mismatched arrays, null when no row matches, and otherwise the
        /// first column of the first row, which can be DBNull.Value.
        /// </summary>
        public static object GetColumnFromColumn(SqlConnection connection, string table, string outputFieldName, string[] fieldNames, object[] fieldValues)
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("SELECT TOP 1 {0} FROM {1}", outputFieldName, table));
            if (fieldNames != null)
            {
                sb.Append(" WHERE ");
                if (fieldValues == null)
                {
                    return -1;
                }
                var count = fieldNames.Length;
                if (count != fieldValues.Length)
                {
                    return -1;
                }

                for (int i = 0; i < count; i++)
                {
                    if (i == (count - 1))
                    {
                        sb.Append(string.Format("({0} = @p{1})", fieldNames[i], i));
                    }
                    else
                    {
                        sb.Append(string.Format("({0} = @p{1}) AND ", fieldNames[i], i));
                    }
                }
            }

            var dataTable = GetQueryResults(connection, sb.ToString(), fieldValues);
            if (dataTable.Rows.Count > 0)
            {
                return GetQueryResults(connection, sb.ToString(), fieldValues).Rows[0].ItemArray[0];
            }

            return null;
        }
    }
}
