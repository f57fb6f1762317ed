using System.Configuration;
using MySql.Data.MySqlClient;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // The report tests' MariaDB: the `mysql=` parameter the dashboard sends, and seeding rows with plain SQL.
    public static class Banco
    {
        public const string Mysql = "127.0.0.1,dashboard,dashboard,dashboard";

        public static void Executar(string sql)
        {
            // Allow User Variables lets seed SQL keep generated ids in @variables between
            // statements.
            using (var conexao = new MySqlConnection(ConfigurationManager.ConnectionStrings["ConnectionEntity"].ConnectionString + ";Allow User Variables=True"))
            {
                conexao.Open();
                // Foreign key checks are off on this connection, so seed rows may reference codes
                // that exist in no parent table.
                new MySqlCommand("SET FOREIGN_KEY_CHECKS=0; " + sql, conexao).ExecuteNonQuery();
            }
        }
    }
}
