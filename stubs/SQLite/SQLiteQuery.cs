// Stand-in for the SQLiteQuery class of the SQLite wrapper over Community.CsharpSqlite: a prepared
// statement on an open SQLiteDB, run through the SQLite engine that Microsoft.Data.Sqlite loads.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Community.CsharpSqlite
{
	public class SQLiteQuery
	{
		private readonly SQLiteDB m_db;
		private sqlite3_stmt m_statement;
		private int m_nextBindIndex = 1;
		private Dictionary<string, int> m_columns;

		public SQLiteQuery(SQLiteDB db, string sql)
		{
			m_db = db;
			sqlite3 handle = db.Connection.Handle;
			int rc = raw.sqlite3_prepare_v2(handle, sql, out m_statement);
			SqliteException.ThrowExceptionForRC(rc, handle);
		}

		// Binds the next '?' of the statement, in order.
		public void Bind(int value)
		{
			int rc = raw.sqlite3_bind_int(Statement, m_nextBindIndex++, value);
			SqliteException.ThrowExceptionForRC(rc, m_db.Connection.Handle);
		}

		// Moves to the next row; false once there are no more rows.
		public bool Step()
		{
			int rc = raw.sqlite3_step(Statement);
			if (rc == raw.SQLITE_ROW)
			{
				return true;
			}
			if (rc == raw.SQLITE_DONE)
			{
				return false;
			}
			SqliteException.ThrowExceptionForRC(rc, m_db.Connection.Handle);
			return false;
		}

		public string GetString(string column)
		{
			int index = ColumnIndex(column);
			if (raw.sqlite3_column_type(m_statement, index) == raw.SQLITE_NULL)
			{
				return null;
			}
			return raw.sqlite3_column_text(m_statement, index).utf8_to_string();
		}

		public int GetInteger(string column)
		{
			return raw.sqlite3_column_int(m_statement, ColumnIndex(column));
		}

		public double GetDouble(string column)
		{
			return raw.sqlite3_column_double(m_statement, ColumnIndex(column));
		}

		public void Release()
		{
			if (m_statement != null)
			{
				m_statement.Dispose();
				m_statement = null;
			}
		}

		private sqlite3_stmt Statement
		{
			get
			{
				if (m_statement == null)
				{
					throw new System.InvalidOperationException("query has been released");
				}
				return m_statement;
			}
		}

		private int ColumnIndex(string column)
		{
			if (m_columns == null)
			{
				m_columns = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
				int count = raw.sqlite3_column_count(Statement);
				for (int i = 0; i < count; i++)
				{
					m_columns[raw.sqlite3_column_name(m_statement, i).utf8_to_string()] = i;
				}
			}
			int index;
			if (!m_columns.TryGetValue(column, out index))
			{
				throw new System.ArgumentException("no column named " + column);
			}
			return index;
		}
	}
}
