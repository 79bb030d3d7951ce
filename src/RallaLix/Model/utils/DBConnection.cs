/*
 * Runs SQL on one SQLite file named by Initialize, opening a fresh connection for each statement
 * and disposing it afterwards. Initialize must run first; it also creates the OPTIONS table if
 * that table is absent.
 */
using Mono.Data.Sqlite;

namespace RallaLix.Model.utils
{
    public class DBConnection
    {
        private static string connectionString = null;

        public static void Initialize(string path)
        {
            connectionString = "Data Source=" + path;
            ExecuteNonQuery("CREATE TABLE IF NOT EXISTS OPTIONS (ID INTEGER PRIMARY KEY AUTOINCREMENT, VALUE TEXT)");
        }

        public static int ExecuteNonQuery(string sql, params object[] values)
        {
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            using (SqliteCommand cmd = Command(conn, sql, values))
                return cmd.ExecuteNonQuery();
        }

        public static object ExecuteScalar(string sql, params object[] values)
        {
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            using (SqliteCommand cmd = Command(conn, sql, values))
                return cmd.ExecuteScalar();
        }

        private static SqliteCommand Command(SqliteConnection conn, string sql, object[] values)
        {
            conn.Open();
            SqliteCommand cmd = new SqliteCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }
    }
}
