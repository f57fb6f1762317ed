/*
 * Checks the digital tachograph report. With MySQL filters, it must refuse more than one vehicle,
 * or a period longer than one day, with a message in dados["Erro"]. With a Firebird database, it
 * must chart a single series of one vehicle's speeds recorded inside the date filter.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using RelatorioIntegracao.Tests.Firebird;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TacografoDigitalTests
    {
        /// <summary>
        /// The start is fixed at 15/03/2024 08:00; veiculos is the comma-joined vehicle list and
        /// ate is the end of the period.
        /// </summary>
        private static string Erro(string veiculos, string ate)
        {
            var filtros = "[{\"CAMPO\":\"veiculo\",\"OPERADOR\":\"selecionar\",\"VALOR1\":\"" + veiculos + "\",\"VALOR2\":\"\",\"NOME\":\"V\"}," +
                "{\"CAMPO\":\"data\",\"OPERADOR\":\"entre\",\"VALOR1\":\"15/03/2024 08:00\",\"VALOR2\":\"" + ate + "\",\"NOME\":\"D\"}]";
            return (string)((IBaseViewModel)((ViewResult)new TacografoDigitalController().Index(width: 800, mysql: Banco.Mysql, filtros: filtros)).Model).dados["Erro"];
        }

        [Fact]
        public void RefusesMoreThanOneVehicleOrMoreThanOneDay()
        {
            Assert.Equal("Você deve selecionar apenas um Veiculo!!!", Erro("1,2", "15/03/2024 12:00"));
            // 16/03/2024 08:01 is one minute past a full day after the start.
            Assert.Equal("Você deve selecionar no maximo 1 dia de intervalo para Tacografo Digital!!!", Erro("1", "16/03/2024 08:01"));
        }

        [Fact]
        public void ChartsTheVehiclesSpeedsInThePeriodFromFirebird()
        {
            using (var db = new FirebirdDatabase())
            {
                db.Executar("INSERT INTO VEICULOS (CODIGO, DESCRICAO, IDENTIFICADOR) VALUES (@p0, 'Caminhão', 'VT1')", db.Codigo(1));
                const string posicao = "INSERT INTO RASTREAMENTO_HISTORICO (CODIGOVEICULO, DATAHORA, VELOCIDADE) VALUES (@p0, @p1, @p2)";
                db.Executar(posicao, db.Codigo(1), new DateTime(2024, 3, 15, 8, 0, 0), 20);
                db.Executar(posicao, db.Codigo(1), new DateTime(2024, 3, 15, 8, 5, 0), 55);
                // 09:30 falls after the 09:00 end of the filter, so only the speeds 20 and 55 are
                // charted.
                db.Executar(posicao, db.Codigo(1), new DateTime(2024, 3, 15, 9, 30, 0), 70);
                var filtros = "[{\"CAMPO\":\"veiculo\",\"OPERADOR\":\"selecionar\",\"VALOR1\":\"" + db.Codigo(1) + "\",\"VALOR2\":\"\",\"NOME\":\"V\"}," +
                    "{\"CAMPO\":\"data\",\"OPERADOR\":\"entre\",\"VALOR1\":\"15/03/2024 07:00\",\"VALOR2\":\"15/03/2024 09:00\",\"NOME\":\"D\"}]";

                var serie = ((IBaseViewModel)((ViewResult)new TacografoDigitalController().Index(width: 800, firebird: FirebirdDatabase.Parametro, filtros: filtros)).Model).getGraph().Series.Single();

                // The series name joins IDENTIFICADOR and DESCRICAO.
                Assert.Equal("VT1 - Caminhão", serie.Name);
                // Speeds are read from each point's X value.
                Assert.Equal(new object[] { 20, 55 }, serie.Data.Select(p => p.X).ToArray());
            }
        }
    }
}
