// Stand-in for SQL Server's System.Data.SqlClient: hands Pulse's T-SQL to SQLite through Mono.Data.Sqlite.
// Commands, parameters and readers are Mono.Data.Sqlite's own; BinaryGUID=False binds a Guid as text.
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        private SqliteConnection _connection;

        public SqlConnection(string connectionString)
        {
            _connection = new SqliteConnection(connectionString + ";BinaryGUID=False");
        }

        public void Open()
        {
            _connection.Open();
        }

        public SqliteCommand CreateCommand()
        {
            return _connection.CreateCommand();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
