/*
 * Its constructor seeds one company's operations, sectors, vehicles and control group, four
 * setores_realizados runs and three tabelas_repositorio readings, all under Empresa. Tests pass
 * Empresas as the report filter, use Codigo for the seeded codes, and compare Celulas strings
 * against Html or Paginas of an action's result.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // Collection rows of one new company for the collection summary reports (ResumoColeta, ResumoColetaMensal,
    // ResumoIndicadoresProdutividade, ResumoMovimentacao, IndicadoresProdutividadeMes, MapaDeProducao).
    // Codes are Empresa * 10 + n: operations Domiciliar (1) and Seletiva (2); sectors A, B (macro NORTE) and C (SUL);
    // vehicles VT1 (1) and VT2 (2), both in control group 1.
    public class Coletas
    {
        /// <summary>
        /// A random six-digit company, from 100000 up to 899999, gives each instance its own code,
        /// and Empresa * 10 + n stays well within int.
        /// </summary>
        public readonly int Empresa = new Random().Next(100000, 900000);

        public Coletas()
        {
            // '{0}1' appends a digit to the company, the same value as Codigo(1). Three runs fall
            // in March 2025 and one in April. The two PESO readings of run K1 share its
            // chave_estrangeira and add up to 4500 + 7500 = 12000, its PRODUCAO_TOTAL.
            Banco.Executar(string.Format(@"
                INSERT INTO operacoes (codigo, descricao, codigoempresa, apagado) VALUES ({0}1, 'Domiciliar {0}', {0}, 'F'), ({0}2, 'Seletiva {0}', {0}, 'F');
                INSERT INTO setores (codigo, codigoempresa, descricao, apelido, macro_setor, apagado, DIS_COLETA) VALUES
                    ({0}1, {0}, 'Setor A', 'SA', 'NORTE', 'F', 2000), ({0}2, {0}, 'Setor B', 'SB', 'NORTE', 'F', 3000), ({0}3, {0}, 'Setor C', 'SC', 'SUL', 'F', 1000);
                INSERT INTO veiculos (codigo, identificador, apagado, codigoempresa) VALUES ({0}1, 'VT1-{0}', 'F', {0}), ({0}2, 'VT2-{0}', 'F', {0});
                INSERT INTO grupos_controle (CODIGO, DESCRICAO, APAGADO, CODIGOEMPRESA) VALUES ({0}1, 'Grupo {0}', 'F', {0});
                INSERT INTO grupos_controle_veiculos (codigogrupocontrole, codigoveiculo, codigoempresa) VALUES ({0}1, {0}1, {0}), ({0}1, {0}2, {0});
                INSERT INTO setores_realizados (codigosetor, codigooperacao, codigoempresa, codigoveiculo, datahora_inicio, datahora_fim, data_execucao, chave_estrangeira,
                    PRODUCAO_TOTAL, QUANTIDADE_TOTAL_VIAGENS, KM_TOTAL, KM_PRODUTIVO_TOTAL, TEMPO_TOTAL, TEMPO_PRODUTIVO_TOTAL, CONSUMO_TOTAL) VALUES
                    ({0}1, {0}1, {0}, {0}1, '2025-03-03 07:00', '2025-03-03 17:00', '2025-03-03', 'K1-{0}', 12000, 2, 50.5, 30.25, 36000, 28800, 100),
                    ({0}2, {0}1, {0}, {0}2, '2025-03-05 07:00', '2025-03-05 12:00', '2025-03-05', 'K2-{0}', 8000, 1, 20, 10, 18000, 9000, 40),
                    ({0}1, {0}1, {0}, {0}1, '2025-04-07 07:00', '2025-04-07 11:00', '2025-04-07', 'K3-{0}', 5000, 1, 15, 12, 14400, 10800, 30),
                    ({0}3, {0}2, {0}, {0}2, '2025-03-10 07:00', '2025-03-10 10:00', '2025-03-10', 'K4-{0}', 3000, 1, 8, 6, 10800, 7200, 20);
                INSERT INTO tabelas_repositorio (codigoveiculo, codigodispositivo, codigomacro, tipo_flag_campo, descricao_campo, valor, datahora, data_execucao, chave_estrangeira, origem) VALUES
                    ({0}1, 1, 1, 'PES', 'PESO', '4500', '2025-03-03 09:00', '2025-03-03', 'K1-{0}', 0), ({0}1, 1, 1, 'PES', 'PESO', '7500', '2025-03-03 15:00', '2025-03-03', 'K1-{0}', 0),
                    ({0}1, 1, 1, 'NUM', 'LITROS', '120.5', '2025-03-03 16:00', '2025-03-03', 'K1-{0}', 0);", Empresa));
        }

        /// <summary>
        /// The company filter as a one-element JSON array, such as [123456].
        /// </summary>
        public string Empresas { get { return "[" + Empresa + "]"; } }

        /// <summary>
        /// Matches the seeded codes only for n from 0 to 9; with Empresa 123456, Codigo(2) is
        /// 1234562.
        /// </summary>
        public int Codigo(int n) { return Empresa * 10 + n; }

        // The grid HTML of each page of a report's model.
        public static string[] Paginas(ActionResult resultado)
        {
            // ViewResultBase covers both ViewResult and PartialViewResult; a model without pages
            // yields its single grid's HTML as the only entry.
            var modelo = (IBaseViewModel)((ViewResultBase)resultado).Model;
            return modelo.getPages().Count == 0 ? new[] { modelo.getGridHtml().ToHtmlString() } : modelo.getPages().Select(p => p.getGridHtml().ToHtmlString()).ToArray();
        }

        public static string Html(ActionResult resultado)
        {
            // All pages' grid HTML joined into one string.
            return string.Concat(Paginas(resultado));
        }

        // Consecutive cells of a grid row.
        public static string Celulas(string align, params object[] valores)
        {
            // Celulas("right", 1, "x") gives <td align="right">1</td><td align="right">x</td>.
            return string.Concat(valores.Select(v => "<td align=\"" + align + "\">" + v + "</td>"));
        }
    }
}
