/*
 * Checks the fuelling control report's average, which divides the kilometres driven since the
 * vehicle's previous fill by the litres of the current fill. The test seeds three runs and their
 * repository readings on a day derived from the random company code and calls Index with a one-day
 * date filter. It then flattens the grid HTML of every page to pipe-separated text and looks for
 * each fill's row.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class ControleAbastecimentoTests
    {
        /// <summary>
        /// e is both the company code and the source of the test day, so separate runs usually
        /// write to different days.
        /// </summary>
        private readonly int e = new Random().Next(100000, 900000);

        [Fact]
        public void AveragesEachFillOverTheKilometresSinceTheVehiclesPreviousFill()
        {
            // A day of its own: Ana fills 50 l at 1500 km, later 25 l at 1800 km; 20 days before, 40 l at 1000 km.
            var dia = new DateTime(2031, 1, 1).AddDays(e % 3000).ToString("yyyy-MM-dd");
            // e % 3000 puts the day up to 2999 days after the base date. Readings link to runs
            // through chave_estrangeira, and the MOTORISTA reading on run C-1 supplies the driver
            // shown for the 50 l fill. The 40 l fill twenty days earlier lies outside the filter
            // yet serves as the previous fill.
            Banco.Executar(string.Format(@"
                INSERT INTO veiculos (identificador, placa, codigoempresa) VALUES ('V1-{0}', 'P{0}', {0}); SET @v1 = LAST_INSERT_ID();
                INSERT INTO motoristas (codigo, codigoempresa, nome) VALUES ('A{0}', {0}, 'Ana {0}');
                INSERT INTO setores_realizados (codigoempresa, codigoveiculo, datahora_inicio, data_execucao, chave_estrangeira) VALUES
                    ({0}, @v1, '{1}' - INTERVAL 20 DAY, '{1}', 'C{0}-0'), ({0}, @v1, '{1} 07:00', '{1}', 'C{0}-1'), ({0}, @v1, '{1} 15:00', '{1}', 'C{0}-2');
                INSERT INTO tabelas_repositorio (codigoveiculo, codigodispositivo, codigomacro, descricao_campo, tipo_flag_campo, valor, datahora, data_execucao, hodometro, chave_estrangeira, origem) VALUES
                    (@v1, 1, 1, 'LITROS', '', '40', '{1}' - INTERVAL 20 DAY, '{1}', 1000, 'C{0}-0', 0),
                    (@v1, 1, 1, 'MOTORISTA', 'MOT', 'A{0}', '{1} 07:05', '{1}', 1490, 'C{0}-1', 0),
                    (@v1, 1, 1, 'LITROS', '', '50', '{1} 07:10', '{1}', 1500, 'C{0}-1', 0),
                    (@v1, 1, 1, 'LITROS', '', '25', '{1} 15:10', '{1}', 1800, 'C{0}-2', 0);", e, dia));

            var resultado = (ViewResult)new ControleAbastecimentoController().Index(mysql: Banco.Mysql, Empresas: "[" + e + "]",
                filtros: "[{\"CAMPO\":\"data\",\"OPERADOR\":\"entre\",\"VALOR1\":\"" + dia + "\",\"VALOR2\":\"" + dia + "\",\"NOME\":\"Data\"}]");

            var html = string.Concat(((IBaseViewModel)resultado.Model).getPages().Select(p => p.getGridHtml().ToHtmlString()));
            // Each tag becomes a pipe and runs of pipes collapse to one, so neighbouring cells
            // read as |a|b|.
            var texto = Regex.Replace(Regex.Replace(html, "<[^>]+>", "|"), @"\|+", "|");
            // n applies the same number pattern the grid is expected to use, so the expected text
            // follows the current culture's separators just as the report does.
            Func<int, string> n = v => ((decimal)v).ToString("#,#00.000");
            // From 1000 to 1500 km is 500 km over 50 l, an average of 10. The next fill, from 1500
            // to 1800 km, is 300 km over 25 l, an average of 12.
            Assert.Contains("|" + n(1000) + "|" + n(1500) + "|" + n(50) + "|" + n(10) + "|Ana " + e + "|", texto);
            Assert.Contains("|" + n(1500) + "|" + n(1800) + "|" + n(25) + "|" + n(12) + "|", texto);
        }
    }
}
