/*
 * Integration tests for five chart reports over one company's week of sector runs. Each instance
 * seeds setores, setores_realizados and tabelas_repositorio readings. Each test then calls a
 * controller's Index with the Semana date filter and reads the chart's series values or names
 * through Serie and Nomes.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // The five reports of TempoProdutivoTotalController.cs over one week of collections (2024-01-01 is a Monday):
    // r1 Monday S1/NORTE 4h, r2 Wednesday S2/SUL 2h, r4 Monday S1 36h (left out of the weekday charts, > 24h),
    // r3 the next Monday (outside the dates asked for). A 'col' row opens a collection, the next row closes it.
    public class TempoProdutivoTotalTests
    {
        private const string Semana = "[{\"CAMPO\":\"data\",\"OPERADOR\":\"entre\",\"VALOR1\":\"2024-01-01\",\"VALOR2\":\"2024-01-07\",\"NOME\":\"Data\"}]";
        /// <summary>
        /// Random company tag. It also prefixes chave_estrangeira, the only link from a repository
        /// row to its run, since those rows carry no company column.
        /// </summary>
        private readonly int empresa = new Random().Next(100000, 900000);

        public TempoProdutivoTotalTests()
        {
            Banco.Executar(string.Format(@"
                INSERT INTO setores (codigoempresa, descricao, macro_setor) VALUES ({0}, 'S1', 'NORTE'); SET @s1 = LAST_INSERT_ID();
                INSERT INTO setores (codigoempresa, descricao, macro_setor) VALUES ({0}, 'S2', 'SUL'); SET @s2 = LAST_INSERT_ID();
                INSERT INTO setores_realizados (codigosetor, codigoempresa, codigoveiculo, datahora_inicio, datahora_fim, data_execucao,
                    hodometro, hodometro_fim, horimetro, horimetro_fim, chave_estrangeira) VALUES
                    (@s1, {0}, 1, '2024-01-01 08:00', '2024-01-01 12:00', '2024-01-01', 1000, 1100, 500, 600, '{0}-1'),
                    (@s2, {0}, 2, '2024-01-03 08:00', '2024-01-03 10:00', '2024-01-03', 2000, 2200, 100, 300, '{0}-2'),
                    (@s1, {0}, 1, '2024-01-08 08:00', '2024-01-08 10:00', '2024-01-08', 1000, 1100, 500, 600, '{0}-3'),
                    (@s1, {0}, 1, '2024-01-01 12:00', '2024-01-03 00:00', '2024-01-01', 1000, 1100, 600, 700, '{0}-4');
                INSERT INTO tabelas_repositorio (codigoveiculo, codigodispositivo, codigomacro, tipo_flag_campo, tipo_flag_valorvalido, valor,
                    datahora, data_execucao, horimetro, hodometro, chave_estrangeira, origem) VALUES
                    (1, 0, 0, NULL, 'col', NULL, '2024-01-01 08:10', '2024-01-01', 510, 1010, '{0}-1', 0),
                    (1, 0, 0, NULL, NULL, NULL, '2024-01-01 09:10', '2024-01-01', 540, 1050, '{0}-1', 0),
                    (1, 0, 0, 'pes', NULL, '2000', '2024-01-01 10:00', '2024-01-01', 550, 1060, '{0}-1', 0),
                    (2, 0, 0, NULL, 'col', NULL, '2024-01-03 08:30', '2024-01-03', 110, 2010, '{0}-2', 0),
                    (2, 0, 0, NULL, NULL, NULL, '2024-01-03 09:00', '2024-01-03', 160, 2060, '{0}-2', 0),
                    (2, 0, 0, 'pes', NULL, '1500', '2024-01-03 09:30', '2024-01-03', 170, 2070, '{0}-2', 0),
                    (1, 0, 0, NULL, 'col', NULL, '2024-01-08 08:10', '2024-01-08', 510, 1010, '{0}-3', 0),
                    (1, 0, 0, 'pes', NULL, '9000', '2024-01-08 09:00', '2024-01-08', 590, 1090, '{0}-3', 0),
                    (1, 0, 0, NULL, 'col', NULL, '2024-01-01 13:00', '2024-01-01', 610, 1010, '{0}-4', 0),
                    (1, 0, 0, NULL, NULL, NULL, '2024-01-01 14:00', '2024-01-01', 690, 1070, '{0}-4', 0);", empresa));
        }

        /// <summary>
        /// Flattens the points of every series in order and converts the chosen coordinate to
        /// decimal.
        /// </summary>
        private decimal[] Serie(ActionResult resultado, Func<Trirand.Web.Mvc.ChartPoint, object> valor)
        {
            return ((IBaseViewModel)((ViewResult)resultado).Model).getGraph().Series.SelectMany(s => s.Data).Select(p => Convert.ToDecimal(valor(p))).ToArray();
        }

        private string[] Nomes(ActionResult resultado)
        {
            return ((IBaseViewModel)((ViewResult)resultado).Model).getGraph().Series.Select(s => s.Name).ToArray();
        }

        [Fact]
        public void TempoProdutivoTotalIsCollectionHourMeterOverTotalPerWeekdayWithinTheDates()
        {
            var resultado = new TempoProdutivoTotalController().Index(width: 600, mysql: Banco.Mysql, filtros: Semana, Empresas: "[" + empresa + "]");
            // By hour meter, r1 collects 540 − 510 = 30 of 600 − 500 = 100 (30%), and r2 collects
            // 160 − 110 = 50 of 300 − 100 = 200 (25%).
            Assert.Equal(new[] { 30m, 0, 25m, 0, 0, 0, 0 }, Serie(resultado, p => p.X));
        }

        [Fact]
        public void KmColetaTotalSemanaIsCollectionKmOverTotalPerWeekdayWithinTheDates()
        {
            var resultado = new KmColetaTotalSemanaController().Index(width: 600, mysql: Banco.Mysql, filtros: Semana, Empresas: "[" + empresa + "]");
            // By odometer, r1 collects 1050 − 1010 = 40 of 100 (40%), and r2 collects 2060 − 2010
            // = 50 of 200 (25%).
            Assert.Equal(new[] { 40m, 0, 25m, 0, 0, 0, 0 }, Serie(resultado, p => p.X));
        }

        [Fact]
        public void KmColetaTotalSetorIsCollectionKmOverTotalPerSector()
        {
            var resultado = new KmColetaTotalSetorController().Index(width: 600, mysql: Banco.Mysql, filtros: Semana, Empresas: "[" + empresa + "]");
            Assert.Equal(new[] { "S1 - NORTE", "S2 - SUL" }, Nomes(resultado));
            // Per sector r4 is kept, so S1 has (40 + 60) / (100 + 100) = 50% and S2 has 50 / 200 =
            // 25%.
            Assert.Equal(new[] { 50m, 25m }, Serie(resultado, p => p.Y));
        }

        [Fact]
        public void PesoColetaMacroSetorIsTonsPerCollectionHourPerMacroSector()
        {
            var resultado = new PesoColetaMacroSetorController().Index(width: 600, mysql: Banco.Mysql, filtros: Semana, Empresas: "[" + empresa + "]");
            Assert.Equal(new[] { "NORTE", "SUL" }, Nomes(resultado));
            // NORTE weighs 2 t over r1's 08:10–09:10 plus r4's 13:00–14:00, so 2 t / 2 h = 1. SUL
            // weighs 1.5 t over 08:30–09:00, so 1.5 / 0.5 = 3.
            Assert.Equal(new[] { 1m, 3m }, Serie(resultado, p => p.Y));
        }

        [Fact]
        public void PesoMacroSetorIsTonsPerExecutionHourPerMacroSector()
        {
            var resultado = new PesoMacroSetorController().Index(width: 600, mysql: Banco.Mysql, filtros: Semana, Empresas: "[" + empresa + "]");
            Assert.Equal(new[] { "NORTE", "SUL" }, Nomes(resultado));
            // Per execution hour, NORTE has 2 t over r1's 4 h plus r4's 36 h = 0.05, and SUL has
            // 1.5 t over 2 h = 0.75.
            Assert.Equal(new[] { 0.05m, 0.75m }, Serie(resultado, p => p.Y));
        }
    }
}
