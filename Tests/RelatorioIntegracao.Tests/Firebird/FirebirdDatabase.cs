using System;
using System.Collections.Generic;
using System.Configuration;
using FirebirdSql.Data.FirebirdClient;

namespace RelatorioIntegracao.Tests.Firebird
{
    // Rows seeded in the Firebird database that run/databases.sh creates (connection string: CONNECTION_STRING_FIREBIRD_ATUAL
    // of App.config, as in Web.config). Every code a test seeds is Marca + 1..999, so its rows are its own; Dispose deletes them.
    public class FirebirdDatabase : IDisposable
    {
        public static string ConnectionString { get { return ConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"]; } }

        // the `firebird=` parameter the dashboard sends for this database
        public const string Parametro = "127.0.0.1/3050,/var/lib/firebird/3.0/data/dashboard.fdb,SYSDBA,masterkey";

        /// <summary>
        /// (1000 + k) * 1000 with k in 0..1999999: a multiple of 1000 from 1,000,000 to
        /// 2,000,999,000, below int.MaxValue. The mask clears the sign bit so the remainder is
        /// never negative. Codes Marca+1..999 never reach another marker.
        /// </summary>
        public readonly int Marca = (1000 + (Guid.NewGuid().GetHashCode() & 0x7fffffff) % 2000000) * 1000;

        /// <summary>
        /// n must stay within 1..999, or Dispose leaves the row behind.
        /// </summary>
        public int Codigo(int n) { return Marca + n; }

        public void Executar(string sql, params object[] valores)
        {
            using (var conn = new FbConnection(ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.Add(new FbParameter("@p" + i, valores[i] ?? DBNull.Value));
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Each table with the column that holds a seeded code. Every row in Marca..Marca+999
            // goes, whichever test seeded it.
            var tabelas = new Dictionary<string, string>
            {
                { "HISTORICO", "CODIGO_VEICULO" }, { "TELEMETRIA_MINUTO", "CODIGO_VEICULO" }, { "USUARIOS_GIS_VEICULOS", "CODIGO_VEICULO" }, { "VEICULOS", "CODIGO" },
                { "SETORES_ROTAS_PACMAN", "CODIGOTRECHO" }, { "SETORES_ROTAS_TRECHOS", "CODIGOROTA" }, { "SETORES_CUMPRIMENTO_PACMAN", "CODIGOCUMPRIMENTO" },
                { "SETORES_CUMPRIMENTO", "CODIGO" }, { "RASTREAMENTO_HISTORICO", "CODIGOVEICULO" },
                { "SETORESROTAS_TRECHOS", "CODIGO_ROTA" }, { "SETORESROTAS", "CODIGO" }, { "SETORES", "CODIGO" }, { "MACROSETORES", "CODIGO" },
            };
            foreach (var t in tabelas)
                Executar("DELETE FROM " + t.Key + " WHERE " + t.Value + " BETWEEN @p0 AND @p1", Marca, Marca + 999);
        }
    }
}
