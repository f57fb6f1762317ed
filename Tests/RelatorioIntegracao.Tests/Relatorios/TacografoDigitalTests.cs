using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class TacografoDigitalTests
    {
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
            Assert.Equal("Você deve selecionar no maximo 1 dia de intervalo para Tacografo Digital!!!", Erro("1", "16/03/2024 08:01"));
        }
    }
}
