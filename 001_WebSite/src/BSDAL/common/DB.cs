/*
 * Runs SQL with positional parameters against a connection string given on each call. Each call
 * opens and disposes its own connection, and Command binds args[i] to @p{i}. Query returns every
 * row in a DataTable, Scalar returns the first column of the first row, and Execute returns the
 * number of rows affected. Get<T> turns one DataRow cell into a typed value for the entity Load
 * methods.
 */
using System.Data;
using System.Data.SqlClient;

namespace BSDAL.common
{
    /// <summary>
    /// Runs SQL with positional parameters @p0, @p1, ...
    /// </summary>
    public static class DB
    {
        static SqlCommand Command(SqlConnection con, string sql, object[] args)
        {
            var cmd = new SqlCommand(sql, con);
            for (int i = 0; i < args.Length; i++)
            {
                // For Execute(cs, "... @p0, @p1", 5, null), @p0 is bound to 5 and @p1 to DBNull.
                // SqlClient leaves out a parameter whose value is plain null, and the statement
                // would then fail for lack of that parameter.
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? System.DBNull.Value);
            }
            return cmd;
        }

        public static DataTable Query(string conString, string sql, params object[] args)
        {
            using (var con = new SqlConnection(conString))
            using (var da = new SqlDataAdapter(Command(con, sql, args)))
            {
                var dt = new DataTable();
                // Fill opens a closed connection itself and closes it afterwards, which is why
                // Query never calls Open.
                da.Fill(dt);
                return dt;
            }
        }

        public static object Scalar(string conString, string sql, params object[] args)
        {
            using (var con = new SqlConnection(conString))
            {
                con.Open();
                return Command(con, sql, args).ExecuteScalar();
            }
        }

        public static int Execute(string conString, string sql, params object[] args)
        {
            using (var con = new SqlConnection(conString))
            {
                con.Open();
                return Command(con, sql, args).ExecuteNonQuery();
            }
        }

        public static T Get<T>(DataRow r, string column)
        {
            // A missing column or a DBNull cell gives default(T): null for string or int?, 0 for
            // int, false for bool. For a nullable T the cell is converted to the underlying type,
            // so a cell holding 4 read as int? converts to Int32 and comes back as 4.
            return r.Table.Columns.Contains(column) && r[column] != System.DBNull.Value ? (T)System.Convert.ChangeType(r[column], System.Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)) : default(T);
        }
    }

    public class DBResponse
    {
        public bool Processed { get; set; }
        public string ErrorMessage { get; set; }
        public int NewID { get; set; }
    }
}
