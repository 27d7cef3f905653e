// Stands in for System.Data.SqlClient (SQL Server, the cloud view services' database), which cannot
// be had here: only the members 020 calls, handing every statement on to PostgreSQL through Npgsql.
// The connection string is an Npgsql one (from the settings, \CloudView DBConnection). The SQL is sent
// as the caller wrote it; @Name parameters are Npgsql's own syntax, and the schema
// (020_WcfServiceClipArchive/Schema/CloudView.sql) gives PostgreSQL what the T-SQL needs. The one
// T-SQL form PostgreSQL cannot parse, "UPDATE ... IF @@ROWCOUNT=0 INSERT ... VALUES (...)", is
// rewritten here into one PostgreSQL statement that does the same. An enum value is sent as its
// number, as SqlClient does.
using System;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        internal readonly NpgsqlConnection m_Connection;

        public SqlConnection(string connectionString)
        {
            m_Connection = new NpgsqlConnection(connectionString);
        }

        public void Open() { m_Connection.Open(); }
        public void Dispose() { m_Connection.Dispose(); }
    }

    public sealed class SqlCommand : IDisposable
    {
        private static readonly Regex s_UpdateElseInsert = new Regex(
            @"^\s*(?<update>UPDATE\s.+?)\s+IF\s+@@ROWCOUNT\s*=\s*0\s+(?<insert>INSERT\s+INTO\s+\S+\s*\([^)]*\))\s*VALUES\s*(?<values>\(.*\))\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly NpgsqlCommand m_Command;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            m_Command = new NpgsqlCommand(m_Translate(cmdText), connection.m_Connection);
            Parameters = new SqlParameterCollection(m_Command.Parameters);
        }

        public SqlParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery() { return m_Command.ExecuteNonQuery(); }
        public SqlDataReader ExecuteReader() { return new SqlDataReader(m_Command.ExecuteReader()); }
        public void Dispose() { m_Command.Dispose(); }

        private static string m_Translate(string _CmdText)
        {
            Match m = s_UpdateElseInsert.Match(_CmdText);
            if (!m.Success)
                return _CmdText;
            return string.Format("WITH updated AS ({0} RETURNING 1) {1} SELECT {2} WHERE NOT EXISTS (SELECT 1 FROM updated)",
                m.Groups["update"].Value.Trim(), m.Groups["insert"].Value, m.Groups["values"].Value.Trim().TrimStart('(').TrimEnd(')'));
        }
    }

    public sealed class SqlParameterCollection
    {
        private readonly NpgsqlParameterCollection m_Parameters;

        internal SqlParameterCollection(NpgsqlParameterCollection _Parameters) { m_Parameters = _Parameters; }

        public void AddWithValue(string parameterName, object value)
        {
            // SqlClient sends an enum as its underlying number; Npgsql would look for a PostgreSQL enum type.
            if (value is Enum) value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            m_Parameters.AddWithValue(parameterName, value);
        }
    }

    public sealed class SqlDataReader : IDisposable
    {
        private readonly NpgsqlDataReader m_Reader;

        internal SqlDataReader(NpgsqlDataReader _Reader) { m_Reader = _Reader; }

        public bool HasRows { get { return m_Reader.HasRows; } }
        public bool Read() { return m_Reader.Read(); }
        public object this[string name] { get { return m_Reader[name]; } }
        public void Dispose() { m_Reader.Dispose(); }
    }
}
