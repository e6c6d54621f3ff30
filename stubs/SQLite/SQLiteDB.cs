// Stand-in for the SQLiteDB class of the SQLite wrapper over Community.CsharpSqlite; the work is handed to Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;

namespace Community.CsharpSqlite
{
	public class SQLiteDB
	{
		private SqliteConnection m_connection;

		internal SqliteConnection Connection
		{
			get
			{
				if (m_connection == null)
				{
					throw new System.InvalidOperationException("database is not open");
				}
				return m_connection;
			}
		}

		public void Open(string path)
		{
			Close();
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
			builder.DataSource = path;
			builder.Pooling = false;
			SqliteConnection connection = new SqliteConnection(builder.ToString());
			connection.Open();
			m_connection = connection;
		}

		public void Close()
		{
			if (m_connection != null)
			{
				m_connection.Dispose();
				m_connection = null;
			}
		}
	}
}
