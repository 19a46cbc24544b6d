// Stands in for System.Data.OleDb with the Microsoft.Jet.OLEDB.4.0 provider, which runs on Windows only:
// the database named by Data Source is opened read-write, without being created, as an SQLite file.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private SqliteConnection connection;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder oleDb = new DbConnectionStringBuilder();
            oleDb.ConnectionString = connectionString;
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            // This stub reads only Data Source, while the real OleDbConnection also uses Provider.
            sqlite.DataSource = (string)oleDb["Data Source"];
            sqlite.Mode = SqliteOpenMode.ReadWrite;
            connection = new SqliteConnection(sqlite.ToString());
        }

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(connection.CreateCommand());
        }
    }

    public class OleDbCommand
    {
        private SqliteCommand command;

        internal OleDbCommand(SqliteCommand command)
        {
            this.command = command;
        }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }
    }
}
