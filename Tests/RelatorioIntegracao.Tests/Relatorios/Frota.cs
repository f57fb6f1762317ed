using System;
using System.Configuration;
using MySql.Data.MySqlClient;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // Two vehicles, two references (client A, reference B) and an operation of one company (a fresh codigoempresa, the
    // marker the reports filter on), plus each test's own rows: `linhas` is SQL that may use {0} (the company), @v1, @v2, @r1, @r2, @op.
    public class Frota
    {
        /// <summary>
        /// A fresh six-digit company per instance: the hash is masked to a non-negative value, then
        /// mapped into 100000..999999. Example: masked 1234567 % 900000 = 334567, + 100000 =
        /// 434567.
        /// </summary>
        public readonly int Empresa = (Guid.NewGuid().GetHashCode() & 0x3fffffff) % 900000 + 100000;
        public readonly int V1, V2, R1, R2, Operacao;

        public Frota(string linhas)
        {
            // With Allow User Variables the connector leaves @v1, @op and the like in the text to
            // MySQL as session variables, instead of treating them as missing command parameters.
            using (var conexao = new MySqlConnection(ConfigurationManager.ConnectionStrings["ConnectionEntity"].ConnectionString + ";Allow User Variables=True"))
            {
                conexao.Open();
                // `linhas` passes through string.Format too, so any literal brace in it must be
                // doubled. The closing SELECT is the only statement that returns rows, so it is
                // the reader's first result set.
                var leitor = new MySqlCommand(string.Format(@"SET FOREIGN_KEY_CHECKS=0;
                    INSERT INTO veiculos (identificador, descricao, placa, apagado, codigoempresa) VALUES ('V1-{0}', 'Caminhão Um', 'P1{0}', 'F', {0}); SET @v1 = LAST_INSERT_ID();
                    INSERT INTO veiculos (identificador, descricao, placa, apagado, codigoempresa) VALUES ('V2-{0}', 'Caminhão Dois', 'P2{0}', 'F', {0}); SET @v2 = LAST_INSERT_ID();
                    INSERT INTO referencias (descricao, tipo, codigoempresa) VALUES ('Cliente A {0}', 'C', {0}); SET @r1 = LAST_INSERT_ID();
                    INSERT INTO referencias (descricao, tipo, codigoempresa) VALUES ('Referência B {0}', 'R', {0}); SET @r2 = LAST_INSERT_ID();
                    INSERT INTO operacoes (descricao, codigoempresa, apagado) VALUES ('Coleta {0}', {0}, 'F'); SET @op = LAST_INSERT_ID();
                    INSERT INTO veiculos_operacoes (CODIGOVEICULO, CODIGOOPERACOES) VALUES (@v1, @op), (@v2, @op);
                    " + linhas + " SELECT @v1, @v2, @r1, @r2, @op;", Empresa), conexao).ExecuteReader();
                // The columns are read by position, so this order must match the SELECT above.
                leitor.Read();
                V1 = leitor.GetInt32(0); V2 = leitor.GetInt32(1); R1 = leitor.GetInt32(2); R2 = leitor.GetInt32(3); Operacao = leitor.GetInt32(4);
            }
        }

        public string Veiculos { get { return V1 + "," + V2; } }
    }
}
