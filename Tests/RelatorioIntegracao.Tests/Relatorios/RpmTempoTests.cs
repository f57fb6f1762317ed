/*
 * Seeds one company's operation, two vehicles with rpm band limits, a driver, and one
 * telemetria_hrom row per vehicle on 10 January 2024. It then walks the form's path: LoadSubtipo
 * with tipo 'mot' lists the drivers, and GetData with the one listed value must yield a single
 * page. That page's view data must carry the driver's name, the summed odometer and one group per
 * vehicle. The random company code keeps each run's rows apart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;
using ViewData = Dashboard.Dominio.Servicos.Relatorios.RpmTempoService.RpmTempoViewData;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // A driver's hours on two vehicles (20.5 km and 30 km), read as the form reads them: the driver chosen from LoadSubtipo.
    public class RpmTempoTests
    {
        /// <summary>
        /// The company code is drawn per test instance, so each test reads only the rows its own
        /// constructor inserted.
        /// </summary>
        private readonly int empresa = new Random().Next(100000, 900000);

        public RpmTempoTests()
        {
            // pt-BR makes the day-first text '10/01/2024 ...' read as 10 January; the setting
            // applies to the whole current thread.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            // Everything runs as one batch, so the MySQL session variables @op, @v1 and @v2, set
            // from LAST_INSERT_ID, stay visible to the later inserts; the two telemetry rows carry
            // odometer values 20.5 and 30.0.
            Banco.Executar(string.Format(@"
                INSERT INTO operacoes (descricao, codigoempresa) VALUES ('Coleta {0}', {0}); SET @op = LAST_INSERT_ID();
                INSERT INTO veiculos (identificador, descricao, codigoempresa) VALUES ('V1-{0}', 'A', {0}); SET @v1 = LAST_INSERT_ID();
                INSERT INTO veiculos (identificador, descricao, codigoempresa) VALUES ('V2-{0}', 'B', {0}); SET @v2 = LAST_INSERT_ID();
                INSERT INTO veiculos_parametros (codigo_veiculo, giro1, giro2, giro3, giro4, giro5) VALUES (@v1, 500, 1000, 1500, 2000, 2500), (@v2, 500, 1000, 1500, 2000, 2500);
                INSERT INTO motoristas (codigo, codigoempresa, nome, matricula) VALUES ('RF{0}', {0}, 'Motorista {0}', '{0}');
                INSERT INTO telemetria_hrom (datahora, codigo_veiculo, codigo_operacao, codigo_motorista, codigoempresa, qtde_freio_pe, qtde_freio_estacionamento,
                    hodometro, vel_maxima, tempo_movimento, tempo_movimento1, tempo_movimento2, tempo_movimento3, tempo_movimento4, tempo_total, tempo_faixaverde,
                    tempo_dentro_faixaverde, faixa_velocidade1, faixa_velocidade2, faixa_velocidade3, faixa_velocidade4, faixa_velocidade5, faixa_velocidade6,
                    faixa_giro1, faixa_giro2, faixa_giro3, faixa_giro4, faixa_giro5, consumo_parcial, tempopedalacel1, tempopedalacel2, tempopedalacel3, tempopedalacel4, tempopedalacel5) VALUES
                    ('2024-01-10 08:00', @v1, @op, 'RF{0}', {0}, 0, 0, 20.5, 70, 3000, 0, 3000, 0, 0, 3600, 0, 0, 0, 0, 0, 0, 0, 0, 600, 600, 600, 600, 0, 10, 100, 200, 0, 0, 0),
                    ('2024-01-10 09:00', @v2, @op, 'RF{0}', {0}, 0, 0, 30.0, 80, 3600, 0, 3600, 0, 0, 3600, 0, 0, 0, 0, 0, 0, 0, 0, 900, 900, 900, 900, 0, 15, 100, 200, 0, 0, 0);", empresa));
        }

        [Fact]
        public void TheDriverChosenFromLoadSubtipoGetsOnePageWithItsVehicles()
        {
            // The window from 00:00 to 23:00 covers both rows, at 08:00 and 09:00.
            const string inicio = "10/01/2024 00:00:00", fim = "10/01/2024 23:00:00";
            var controller = new RpmTempoController();
            // The Single call below fails unless LoadSubtipo lists exactly one driver for this
            // company.
            var subtipos = (Dictionary<string, List<SelectListItem>>)controller.LoadSubtipo(mysql: Banco.Mysql, Empresas: "[" + empresa + "]",
                horaInicial: inicio, horaFinal: fim, tipo: "mot").Data;

            var resultado = (PartialViewResult)controller.GetData(width: 1000, mysql: Banco.Mysql, Empresas: "[" + empresa + "]", horaInicial: inicio,
                horaFinal: fim, tipo: "mot", subTipo: subtipos["subtipo"].Single().Value);

            var pagina = (ViewData)((IBaseViewModel)resultado.Model).getPages().Single().dados["viewData"];
            Assert.Equal("Motorista " + empresa, pagina.descricaoagrupador);
            // 20.5 + 30.0 = 50.5 for the driver across both vehicles.
            Assert.Equal(50.5m, pagina.hodometrocalc);
            // Sorted because the order of the vehicle groups is not part of the assertion.
            Assert.Equal(new[] { 20.5m, 30m }, pagina.agrupados.Select(a => a.hodometrocalc).OrderBy(km => km).ToArray());
        }
    }
}
