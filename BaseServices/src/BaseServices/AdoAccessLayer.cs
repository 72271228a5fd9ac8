/*
 * Treats one fixed user ID as the administrator, and fills a DataTable from a SQL string over a
 * connection the caller supplies, returning its rows.
 */
using System.Data;
using System.Data.SqlClient;

namespace BaseServices
{
    public class AdoAccessLayer
    {
        public const int MASTER_DBA_ID = 1;

        #region User ID
        public bool IsAdmin(int nUserId)
        {
            return nUserId == MASTER_DBA_ID;
        }
        #endregion User ID

        #region Query Methods

        protected DataRowCollection GetQueryResults(SqlConnection connection, string query)
        {
            // SqlDataAdapter.Fill opens a closed connection itself and closes it again afterwards.
            using (var adapter = new SqlDataAdapter(query, connection))
            {
                using (var table = new DataTable())
                {
                    // fill the DataTable using default values
                    adapter.Fill(table);

                    return table.Rows;
                }
            }
        }
        #endregion Query Methods
    }
}
