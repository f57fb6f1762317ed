/*
 * Tests the hourly telemetry report in analytic, synthetic and ranking form, per vehicle (vei) and
 * per driver (mot). The constructor sets the pt-BR culture and seeds data for a random company: an
 * operation, two vehicles, a driver, and an alarm with weight 2 and allowance 0.03. Hourly rows
 * per vehicle go into telemetria_hro, rows per vehicle and driver into telemetria_hrom, and alarm
 * counts into the matching alarm tables. Paginas pulls each page's TelemetriaViewData out of its
 * dados dictionary, and RankingHtml renders the ranking's single page. The expected figures are
 * worked from the seeded seconds and counts.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;
using ViewData = Dashboard.Dominio.Servicos.Relatorios.TelemetriaPorHoraService.TelemetriaViewData;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // One day of hourly telemetry: vehicle V1 drives 2 hours and V2 1 hour in the collection, both V1's first hour and
    // V2's hour with driver M; V1 commits 6 speed excesses (weight 2, 1 allowed) in its hours, 4 of them with M.
    public class TelemetriaPorHoraTests
    {
        /// <summary>
        /// A random code keeps rows from other runs in the shared database out of this company's
        /// queries.
        /// </summary>
        private readonly int empresa = new Random().Next(100000, 900000);

        public TelemetriaPorHoraTests()
        {
            // Sets the culture for the current thread so that, wherever the current culture is
            // used, dates such as 10/01/2024 read day first.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            // One shared column list; its {0} takes "codigo_motorista," only for the driver table,
            // so both tables keep the same column order.
            const string colunas = "(datahora, codigo_veiculo, codigo_operacao, {0} codigoempresa, qtde_freio_pe, qtde_freio_estacionamento, hodometro, vel_maxima, " +
                "tempo_movimento, tempo_movimento1, tempo_movimento2, tempo_movimento3, tempo_movimento4, tempo_total, tempo_faixaverde, tempo_dentro_faixaverde, " +
                "faixa_velocidade1, faixa_velocidade2, faixa_velocidade3, faixa_velocidade4, faixa_velocidade5, faixa_velocidade6, " +
                "faixa_giro1, faixa_giro2, faixa_giro3, faixa_giro4, faixa_giro5, consumo_parcial, tempopedalacel1, tempopedalacel2, tempopedalacel3, tempopedalacel4, tempopedalacel5)";
            // colunas is formatted before it is concatenated, so its {0} is already filled when
            // the outer Format puts empresa into the remaining placeholders. In telemetria_hrom
            // the driver has V1 at 08:00 and V2 at 09:00.
            Banco.Executar(string.Format(@"
                INSERT INTO operacoes (descricao, codigoempresa, apagado) VALUES ('Coleta {0}', {0}, 'F'); SET @op = LAST_INSERT_ID();
                INSERT INTO veiculos (identificador, descricao, placa, codigoempresa) VALUES ('V1-{0}', 'Caminhao A', 'AAA1111', {0}); SET @v1 = LAST_INSERT_ID();
                INSERT INTO veiculos (identificador, descricao, placa, codigoempresa) VALUES ('V2-{0}', 'Caminhao B', 'BBB2222', {0}); SET @v2 = LAST_INSERT_ID();
                INSERT INTO motoristas (codigo, codigoempresa, nome, matricula) VALUES ('RF{0}', {0}, 'Motorista {0}', '{0}');
                INSERT INTO descricaoalarmesoperacao (descricao, toleranciaquantidade) VALUES ('Excesso {0}', 'T'); SET @al = LAST_INSERT_ID();
                INSERT INTO alarmes_pesovigente (codigoalarmeoperacao, data_vigencia, peso, permitido) VALUES (@al, '2020-01-01', 2, 0.03);
                INSERT INTO telemetria_hro " + string.Format(colunas, "") + @" VALUES
                    ('2024-01-10 08:00', @v1, @op, {0}, 3, 1, 20.5, 70, 3000, 0, 3000, 0, 0, 3600, 2000, 1500, 1, 1, 1, 0, 0, 0, 600, 600, 600, 600, 0, 10, 0, 0, 0, 0, 0),
                    ('2024-01-10 09:00', @v1, @op, {0}, 2, 0, 10.0, 60, 1800, 0, 1800, 0, 0, 3600, 2000, 1000, 1, 1, 0, 0, 0, 0, 300, 300, 300, 300, 0, 5, 0, 0, 0, 0, 0),
                    ('2024-01-10 08:00', @v2, @op, {0}, 1, 0, 30.0, 80, 3600, 0, 3600, 0, 0, 3600, 3000, 3000, 1, 1, 1, 0, 0, 0, 900, 900, 900, 900, 0, 15, 0, 0, 0, 0, 0);
                INSERT INTO telemetria_hrom " + string.Format(colunas, "codigo_motorista,") + @" VALUES
                    ('2024-01-10 08:00', @v1, @op, 'RF{0}', {0}, 3, 1, 20.5, 70, 3000, 0, 3000, 0, 0, 3600, 2000, 1500, 1, 1, 1, 0, 0, 0, 600, 600, 600, 600, 0, 10, 0, 0, 0, 0, 0),
                    ('2024-01-10 09:00', @v2, @op, 'RF{0}', {0}, 1, 0, 30.0, 80, 3600, 0, 3600, 0, 0, 3600, 3000, 3000, 1, 1, 1, 0, 0, 0, 900, 900, 900, 900, 0, 15, 0, 0, 0, 0, 0);
                INSERT INTO alarmes_hro_telemetria (datahora, codigo_veiculo, codigo_operacao, codigoalarme, codigoempresa, quantidade, duracao) VALUES
                    ('2024-01-10 08:00', @v1, @op, @al, {0}, 4, 120), ('2024-01-10 09:00', @v1, @op, @al, {0}, 2, 60);
                INSERT INTO alarmes_hrom_telemetria (datahora, codigo_veiculo, codigo_operacao, codigo_motorista, codigoalarme, codigoempresa, quantidade, duracao) VALUES
                    ('2024-01-10 08:00', @v1, @op, 'RF{0}', @al, {0}, 4, 120);", empresa));
        }

        /// <summary>
        /// Runs GetData for the whole day, 00:00 to 23:00, with operacao 0, and casts each page's
        /// "viewData" entry to the view data type.
        /// </summary>
        private ViewData[] Paginas(string tipoRelatorio, string tipo)
        {
            var resultado = (PartialViewResult)new TelemetriaPorHoraController().GetData(width: 1000, mysql: Banco.Mysql, Empresas: "[" + empresa + "]",
                horaInicial: "10/01/2024 00:00:00", horaFinal: "10/01/2024 23:00:00", operacao: "0", tipo: tipo, tipo_relatorio: tipoRelatorio);
            return ((IBaseViewModel)resultado.Model).getPages().Select(p => (ViewData)p.dados["viewData"]).ToArray();
        }

        /// <summary>
        /// Single fails the test unless the ranking fits on exactly one page.
        /// </summary>
        private string RankingHtml(string tipo, string horaInicial, string horaFinal)
        {
            var resultado = (PartialViewResult)new TelemetriaPorHoraController().GetData(width: 1000, mysql: Banco.Mysql, Empresas: "[" + empresa + "]",
                horaInicial: horaInicial, horaFinal: horaFinal, operacao: "0", tipo: tipo, tipo_relatorio: "ranking", operacaoPagina: "0");
            return ((IBaseViewModel)resultado.Model).getPages().Single().getGridHtml().ToHtmlString();
        }

        [Fact]
        public void AnaliticoSumsTheHoursOfEachVehicleAndDiscountsTheExcessesFromTheGreenBandEfficiency()
        {
            var v1 = Paginas("analitico", "vei").Single(p => p.descricaoveiculo.StartsWith("V1-"));

            // The two hourly odometer readings are summed: 20.5 + 10.0 = 30.5.
            Assert.Equal(30.5m, v1.hodometrocalc);
            Assert.Equal(62.5m, v1.eficienciamot);                      // (1500 + 1000) / (2000 + 2000)
            Assert.Equal("6", v1.alarmes.Single().registrado);
            Assert.Equal(0.2m, v1.alarmes.Single().descontos);          // weight 2 x (6 - 2 allowed: 0.03% of 7200 s) / 4000 s in the green band x 100
            // The score is the efficiency of 62.5 minus the 0.2 discount.
            Assert.Equal(62.3m, v1.nota);
        }

        [Fact]
        public void SinteticoJoinsTheVehiclesOfADriverIntoOnePage()
        {
            // The analytic report by driver splits the driver's two vehicles into two pages; the
            // synthetic report below merges them into one.
            Assert.Equal(2, Paginas("analitico", "mot").Length);

            var motorista = Paginas("sintetico", "mot").Single();
            Assert.Equal("Motorista " + empresa, motorista.descricaoagrupador);
            Assert.Equal(2, motorista.totalveiculos);
            // V1's 08:00 hour (20.5) plus V2's 09:00 hour (30.0), the two hours that
            // telemetria_hrom gives the driver.
            Assert.Equal(50.5m, motorista.hodometrocalc);
            Assert.Equal(90m, motorista.eficienciamot);                 // (1500 + 3000) / (2000 + 3000)
            Assert.Equal(89.92m, motorista.nota);                       // 90 - 2 x (4 - 2) / 5000 x 100
        }

        [Fact]
        public void RankingOfDriversNamesTheDriverByTheCodeInTheTelemetry()
        {
            // The driver appears by the name found in motoristas for code RF plus the company
            // number.
            var html = RankingHtml("mot", "10/01/2024 00:00:00", "10/01/2024 23:00:00");
            Assert.Contains("Motorista " + empresa, html);
        }

        [Fact]
        public void RankingOfDriversKeepsADriverCodeNoDriverHas()
        {
            // Moves V2's hour to the code NR plus the company number, which no motoristas row has;
            // the ranking must still name the known driver from V1's hour.
            Banco.Executar(string.Format("UPDATE telemetria_hrom SET codigo_motorista = 'NR{0}' WHERE codigoempresa = {0} AND datahora = '2024-01-10 09:00'", empresa));
            var html = RankingHtml("mot", "10/01/2024 00:00:00", "10/01/2024 23:00:00");
            Assert.Contains("Motorista " + empresa, html);
        }

        [Fact]
        public void RankingOfVehiclesOverDaysStartingAndEndingMidDayReadsTheWholeDaysBetween()
        {
            // Runs from noon on the 9th to noon on the 11th; both vehicles' rows on the 10th lie
            // inside this range and must be listed.
            var html = RankingHtml("vei", "09/01/2024 12:00:00", "11/01/2024 12:00:00");
            Assert.Contains("V1-" + empresa, html);
            Assert.Contains("V2-" + empresa, html);
        }
    }
}
