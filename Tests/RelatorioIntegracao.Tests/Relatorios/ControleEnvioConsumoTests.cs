/*
 * Checks the consumption-sending control report, which totals each vehicle's distance per day
 * along with the part of it that has a consumption value. The test seeds one line with four
 * terminal records on a day derived from the random code, asks GetData for that day alone, and
 * reads the grid of every page as pipe-separated text.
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
    public class ControleEnvioConsumoTests
    {
        private readonly int e = new Random().Next(100000, 900000);

        [Fact]
        public void TotalsEachVehiclesDistanceAndTheDistanceWithConsumptionPerDay()
        {
            // A day of its own: 12 km with consumption, 5 km with zero and 3 km with none; the next day 9 km.
            var dia = new DateTime(2031, 1, 1).AddDays(e % 3000);
            // Records one to three fall on the test day with distances of 12000, 5000 and 3000 and
            // consumptions of 4, 0 and NULL. The fourth falls at 00:10 on the next day with 9000.
            Banco.Executar(string.Format(@"
                INSERT INTO veiculos (identificador, codigoempresa) VALUES ('V1-{0}', {0}); SET @v1 = LAST_INSERT_ID();
                INSERT INTO linhas_tabelas (codigoempresa, data_hora_insercao, datahora_ultimo_historico, datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado)
                    VALUES ({0}, NOW(), NOW(), NOW(), 0, 0); SET @l = LAST_INSERT_ID();
                INSERT INTO linhas_terminais (codigo, codigo_pai, diferenca_chegada, diferenca_saida, consumo, DISTANCIA_PERCORRIDA, codigo_veiculo_chegada, hora_prevista_chegada) VALUES
                    (1, @l, 0, 0, 4, 12000, @v1, '{1} 08:00'), (2, @l, 0, 0, 0, 5000, @v1, '{1} 12:00'), (3, @l, 0, 0, NULL, 3000, @v1, '{1} 23:30'),
                    (4, @l, 0, 0, 2, 9000, @v1, '{1} 00:10' + INTERVAL 1 DAY);", e, dia.ToString("yyyy-MM-dd")));

            var resultado = (PartialViewResult)new ControleEnvioConsumoController().GetData(width: 800, mysql: Banco.Mysql, tipodata: "entre",
                datainicio: dia.ToString("dd'/'MM'/'yyyy"), datafim: dia.ToString("dd'/'MM'/'yyyy"));

            var html = string.Concat(((IBaseViewModel)resultado.Model).getPages().Select(p => p.getGridHtml().ToHtmlString()));
            var texto = Regex.Replace(Regex.Replace(html, "<[^>]+>", "|"), @"\|+", "|");
            // The three same-day records sum to 20000, but only the one with consumption 4 counts
            // toward 12000. Zero and NULL both count as no consumption.
            Assert.Contains("|V1-" + e + "|" + 20000f.ToString("#,##0.00") + "|" + 12000f.ToString("#,##0.00") + "|", texto);
            // A single occurrence of the vehicle shows that the next day's record adds no row of
            // its own.
            Assert.Single(Regex.Matches(texto, "V1-" + e));
        }
    }
}
