/*
 * Checks the visits report. The Visitas SQL, handed to Frota, stores three visits on 15 March and
 * one on 20 March: type C at reference @r1 and type R at @r2. The test filters by that day and by
 * the company's vehicles, then keys each page by the part of its title before the first '-'.
 */
using System.Linq;
using System.Net;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class VisitasTests
    {
        public const string Visitas = @"INSERT INTO visitas (tipo, codigocliref, codigoveiculo, data_entrada, data_saida, descricao, endereco, numero, cidade, uf) VALUES
            ('C', @r1, @v1, '2024-03-15 08:00', '2024-03-15 09:30', 'Cliente A {0}', 'Rua X', 10, 'Cidade', 'SP'),
            ('C', @r1, @v2, '2024-03-15 10:00', '2024-03-15 10:15', 'Cliente A {0}', 'Rua X', 10, 'Cidade', 'SP'),
            ('R', @r2, @v1, '2024-03-15 11:00', '2024-03-15 12:00', 'Referência B {0}', 'Av Y', 20, 'Cidade', 'SP'),
            ('R', @r2, @v1, '2024-03-20 11:00', '2024-03-20 12:00', 'Referência B {0}', 'Av Y', 20, 'Cidade', 'SP');";

        /// <summary>
        /// The range ends at midnight on the 16th, which excludes the 20 March visit. filtroExtra
        /// goes inside the JSON array and must start with a comma.
        /// </summary>
        public static string DoDia15(string filtroExtra = "")
        {
            return "[{\"CAMPO\":\"data_entrada\",\"OPERADOR\":\"entre\",\"VALOR1\":\"2024-03-15 00:00\",\"VALOR2\":\"2024-03-16 00:00\",\"NOME\":\"Data\"}" + filtroExtra + "]";
        }

        private readonly Frota frota = new Frota(Visitas);

        [Fact]
        public void GroupsTheDaysVisitsOfTheChosenVehiclesByReferenceWithCountAndTimeSpent()
        {
            var filtros = DoDia15(",{\"CAMPO\":\"veiculo\",\"OPERADOR\":\"selecionar\",\"VALOR1\":\"" + frota.Veiculos + "\",\"VALOR2\":\"\",\"NOME\":\"V\"}");
            var model = (IBaseViewModel)((ViewResult)new VisitasController().Index(mysql: Banco.Mysql, filtros: filtros)).Model;

            // Pages are HTML-decoded so accented labels match plain strings. A description
            // containing '-' would cut its key short.
            var paginas = model.getPages().ToDictionary(p => p.Title.Split('-')[0].Trim(), p => WebUtility.HtmlDecode(p.getGridHtml().ToHtmlString()));
            Assert.Equal(2, paginas.Count);
            var clienteA = paginas["Cliente: Cliente A " + frota.Empresa];
            Assert.Contains("Número de Visitas: 2", clienteA);
            // V1 from 08:00 to 09:30 is 90 min, plus V2 from 10:00 to 10:15 is 15 min, for
            // 01:45:00.
            Assert.Contains("Tempo de Permanência: 01:45:00", clienteA);
            Assert.Contains("V1-" + frota.Empresa, clienteA);
            Assert.Contains("V2-" + frota.Empresa, clienteA);
            var referenciaB = paginas["Referência: Referência B " + frota.Empresa];
            Assert.Contains("Número de Visitas: 1", referenciaB);
            // Only Referência B's 15 March visit, 11:00–12:00, falls in range.
            Assert.Contains("Tempo de Permanência: 01:00:00", referenciaB);
        }
    }
}
