/*
 * Shared fixture for the Contestacao* report tests. Semear writes a full set of rows under a fresh
 * random company code and returns that code. Lista formats codes as the JSON string array the
 * controllers take as filters. Grid unwraps the first page's grid HTML from a controller result.
 * Each test class calls Semear from a field initializer, so every test instance gets its own
 * company, and the assertions embed the code to find their rows.
 */
using System;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // The rows the Contestacao* reports read, under a company code of their own: sector C01 runs Mon/Wed/Fri and B02 Tue/Thu;
    // in March 2031 C01 ran on the 3rd and 5th under "Coleta", B02 on the 4th under "Varricao". C01's route of the 3rd was contested
    // at 10:00, answered at 15:30 (with a justified point) and approved the next day (status 3); B02's of the 4th is unanswered (status 1).
    public static class Contestacoes
    {
        /// <summary>
        /// Period bounds in day/month/year form, covering the month in which all seeded runs and
        /// contestations fall.
        /// </summary>
        public const string Inicio = "01/03/2031", Fim = "31/03/2031";

        public static int Semear()
        {
            // A six-digit code that becomes the company's key and a suffix on descriptions, so
            // reports and assertions can pick out this instance's rows.
            var empresa = new Random().Next(100000, 900000);
            // The statements run as one batch and chain keys through session variables set from
            // LAST_INSERT_ID. Sectors, operations, vehicle and users come first, then the runs and
            // contestations that use them, then the history row @h2 before its justified point.
            // The last insert reads LAST_INSERT_ID right after the trecho row, so no insert may go
            // between them.
            Banco.Executar(string.Format(@"
                INSERT INTO empresas (codigo, descricao, bus_tolerancia_cheg_adiantada, bus_tolerancia_cheg_atrasada, bus_tolerancia_saida_adiantada, bus_tolerancia_saida_atrasada)
                    VALUES ({0}, 'Empresa {0}', '00:00', '00:00', '00:00', '00:00');
                INSERT INTO setores (codigoempresa, descricao, apelido, DOMINGO, SEGUNDA, TERCA, QUARTA, QUINTA, SEXTA, SABADO) VALUES ({0}, 'Centro {0}', 'C01', 0, 1, 0, 1, 0, 1, 0); SET @s1 = LAST_INSERT_ID();
                INSERT INTO setores (codigoempresa, descricao, apelido, DOMINGO, SEGUNDA, TERCA, QUARTA, QUINTA, SEXTA, SABADO) VALUES ({0}, 'Bairro {0}', 'B02', 0, 0, 1, 0, 1, 0, 0); SET @s2 = LAST_INSERT_ID();
                INSERT INTO operacoes (descricao, codigoempresa) VALUES ('Coleta {0}', {0}); SET @op1 = LAST_INSERT_ID();
                INSERT INTO operacoes (descricao, codigoempresa) VALUES ('Varricao {0}', {0}); SET @op2 = LAST_INSERT_ID();
                INSERT INTO veiculos (identificador, codigoempresa) VALUES ('V{0}', {0}); SET @v = LAST_INSERT_ID();
                INSERT INTO motoristas (codigo, codigoempresa, nome) VALUES ('M1', {0}, 'Joao');
                INSERT INTO usuarios (NOME) VALUES ('Fiscal {0}'); SET @u1 = LAST_INSERT_ID();
                INSERT INTO usuarios (NOME) VALUES ('Encarregado {0}'); SET @u2 = LAST_INSERT_ID();
                INSERT INTO alarmes_justificativas (descricao) VALUES ('Rua bloqueada'); SET @aj = LAST_INSERT_ID();
                INSERT INTO setores_realizados (codigosetor, codigooperacao, codigoempresa, agenda, codigoveiculo, datahora_inicio, data_execucao, status_abertura, motorista) VALUES
                    (@s1, @op1, {0}, 'AG1', @v, '2031-03-03 07:00', '2031-03-03', 0, 'M1'), (@s2, @op2, {0}, 'AG2', @v, '2031-03-04 07:00', '2031-03-04', 0, 'M1'),
                    (@s1, @op1, {0}, 'AG1', @v, '2031-03-05 07:00', '2031-03-05', 0, 'M1');
                INSERT INTO contestacao (CODIGO_USUARIO, CODIGO_SETOR, DATA_COLETA, DATA_CADASTRO, STATUS_CONTESTACAO) VALUES (@u1, @s1, '2031-03-03', '2031-03-03 10:00', 3); SET @c1 = LAST_INSERT_ID();
                INSERT INTO contestacao (CODIGO_USUARIO, CODIGO_SETOR, DATA_COLETA, DATA_CADASTRO, STATUS_CONTESTACAO) VALUES (@u1, @s2, '2031-03-04', '2031-03-04 11:00', 1); SET @c2 = LAST_INSERT_ID();
                INSERT INTO contestacao_historico (CODIGO_CONTESTACAO, DATA_CADASTRO, CODIGO_USUARIO, JUSTIFICATIVA, OBSERVACAO, RESPONSAVEL) VALUES (@c1, '2031-03-03 10:00', @u1, NULL, 'Ponto não coletado', 'T');
                INSERT INTO contestacao_historico (CODIGO_CONTESTACAO, DATA_CADASTRO, CODIGO_USUARIO, JUSTIFICATIVA, OBSERVACAO, RESPONSAVEL) VALUES (@c1, '2031-03-03 15:30', @u2, @aj, 'Rua fechada', 'M'); SET @h2 = LAST_INSERT_ID();
                INSERT INTO contestacao_historico (CODIGO_CONTESTACAO, DATA_CADASTRO, CODIGO_USUARIO, JUSTIFICATIVA, OBSERVACAO, RESPONSAVEL) VALUES
                    (@c1, '2031-03-04 09:00', @u1, NULL, 'Aceito', 'T'), (@c2, '2031-03-04 11:00', @u1, NULL, 'Lixo na calcada', 'T');
                INSERT INTO contestacao_trecho (ENDERECO) VALUES ('Rua A, 10');
                INSERT INTO contestacao_hist_trecho (CODIGO_HISTORICO, CODIGO_CONT_TRECHO, JUSTIFICATIVA, OBSERVACAO) VALUES (@h2, LAST_INSERT_ID(), @aj, 'Portao fechado');", empresa));
            return empresa;
        }

        public static string Lista(params object[] codigos)
        {
            // Example: Lista(123, 456) gives ["123","456"]. With no codes, string.Join yields an
            // empty string and the result is [""], not an empty array.
            return "[\"" + string.Join("\",\"", codigos) + "\"]";
        }

        // The grid of the report's single page, as GetData computed it.
        public static string Grid(ActionResult resultado)
        {
            // The casts require a ViewResultBase whose model implements IBaseViewModel, and at
            // least one page; otherwise this throws.
            return ((IBaseViewModel)((ViewResultBase)resultado).Model).getPages()[0].getGridHtml().ToHtmlString();
        }
    }
}
