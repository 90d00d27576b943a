/*
 * Stand-in for the Access database (Jet OLE DB provider), which this machine does not have: the
 * System.Data.OleDb classes the programs call, compiled into them only when not on Windows (a
 * source type wins over the framework's, CS0436), backed by Mono.Data.Sqlite. The .mdb file is a
 * SQLite file; "\" in its path become "/". Parameters bind to "?" by position, as in OLE DB.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Integer = 3,
    }

    public sealed class OleDbError
    {
        internal OleDbError(string message) { Message = message; }
        public string Message { get; }
    }

    public sealed class OleDbErrorCollection
    {
        private readonly List<OleDbError> erros = new List<OleDbError>();
        internal OleDbErrorCollection(string message) { erros.Add(new OleDbError(message)); }
        public OleDbError this[int index] { get { return erros[index]; } }
    }

    public sealed class OleDbException : DbException
    {
        internal OleDbException(string message, Exception inner) : base(message, inner)
        {
            Errors = new OleDbErrorCollection(message);
        }

        public OleDbErrorCollection Errors { get; }

        internal static T Executar<T>(Func<T> acao)
        {
            try
            {
                return acao();
            }
            catch (SqliteException erro)
            {
                throw new OleDbException(erro.Message, erro);
            }
        }
    }

    public sealed class OleDbConnection
    {
        internal readonly SqliteConnection Conexao;

        public OleDbConnection(string connectionString)
        {
            string arquivo = "";
            // Only the Data Source key is read and every other key is ignored in this stub, unlike
            // System.Data.OleDb, which uses Provider to choose the driver.
            foreach (string parte in connectionString.Split(';'))
            {
                string[] chaveValor = parte.Split(new[] { '=' }, 2);
                if (chaveValor.Length == 2 && chaveValor[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    arquivo = chaveValor[1].Trim().Replace('\\', '/');
            }
            Conexao = new SqliteConnection("Data Source=" + arquivo + ";Version=3;FailIfMissing=True");
        }

        public void Open()
        {
            OleDbException.Executar(() => { Conexao.Open(); return 0; });
        }

        public void Close()
        {
            Conexao.Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand("", this);
        }
    }

    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, object value) { ParameterName = name; Value = value; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> Itens = new List<OleDbParameter>();

        public OleDbParameter AddWithValue(string name, object value)
        {
            OleDbParameter p = new OleDbParameter(name, value);
            Itens.Add(p);
            return p;
        }

        /// <summary>
        /// The OleDbType argument is ignored in this stub, unlike System.Data.OleDb, which gives
        /// the new parameter that type.
        /// </summary>
        public OleDbParameter Add(string name, OleDbType type)
        {
            return AddWithValue(name, null);
        }

    }

    public sealed class OleDbCommand
    {
        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        /// <summary>
        /// CommandType is kept but never read in this stub, unlike System.Data.OleDb, where
        /// StoredProcedure and TableDirect change how CommandText runs.
        /// </summary>
        public CommandType CommandType { get; set; }
        public OleDbParameterCollection Parameters { get; }

        internal SqliteCommand Preparar()
        {
            SqliteCommand comando = new SqliteCommand(CommandText, Connection.Conexao);
            foreach (OleDbParameter p in Parameters.Itens)
                comando.Parameters.Add(new SqliteParameter { Value = p.Value ?? DBNull.Value });
            return comando;
        }

        public OleDbDataReader ExecuteReader()
        {
            return OleDbException.Executar(() => new OleDbDataReader(Preparar().ExecuteReader()));
        }

        public int ExecuteNonQuery()
        {
            return OleDbException.Executar(() => Preparar().ExecuteNonQuery());
        }

    }

    public sealed class OleDbDataReader : IDisposable
    {
        internal readonly SqliteDataReader Leitor;

        internal OleDbDataReader(SqliteDataReader leitor) { Leitor = leitor; }

        public bool Read() { return Leitor.Read(); }
        public string GetString(int i) { return Leitor.GetString(i); }
        /// <summary>
        /// Any value Convert.ToInt32 accepts becomes an int in this stub, unlike System.Data.OleDb,
        /// which throws InvalidCastException when the column is not a 32-bit integer.
        /// </summary>
        public int GetInt32(int i) { return Convert.ToInt32(Leitor.GetValue(i)); }
        public void Close() { Leitor.Close(); }
        public void Dispose() { Leitor.Dispose(); }
    }

    public sealed class OleDbDataAdapter
    {
        private readonly OleDbCommand comando;

        public OleDbDataAdapter(OleDbCommand selectCommand) { comando = selectCommand; }

        public int Fill(DataTable tabela)
        {
            using (OleDbDataReader leitor = comando.ExecuteReader())
            {
                tabela.Load(leitor.Leitor);
                return tabela.Rows.Count;
            }
        }
    }
}
