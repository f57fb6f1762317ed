/*
 * Tests the stop points report on a Frota fixture built from the given insert. The insert places
 * four stops of two vehicles over two days. Paginas calls GetData for 15 March 2024 and keys each
 * page's decoded grid HTML by the second word of its title. The second test checks the parameter
 * page's operations and references and the vehicles listed for an operation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class PontosDeParadaTests
    {
        private readonly Frota frota = new Frota(@"INSERT INTO pontos_parada (codigo_veiculo, codigoempresa, descricao_veiculo, placa, chegada, saida, latitude, longitude,
                codigo_cliente_referencia, endereco, numero, bairro, cidade, uf) VALUES
            (@v1, {0}, 'Caminhão Um', 'P1{0}', '2024-03-15 08:00', '2024-03-15 08:30', -23550000, -46630000, @r1, 'Rua X', 10, 'Centro', 'Cidade', 'SP'),
            (@v1, {0}, 'Caminhão Um', 'P1{0}', '2024-03-15 21:00', '2024-03-15 22:00', -23560000, -46640000, NULL, NULL, NULL, NULL, NULL, NULL),
            (@v2, {0}, 'Caminhão Dois', 'P2{0}', '2024-03-15 09:00', '2024-03-15 09:10', -23560000, -46640000, @r2, 'Av Y', 20, NULL, 'Cidade', 'SP'),
            (@v1, {0}, 'Caminhão Um', 'P1{0}', '2024-03-16 09:00', '2024-03-16 10:00', -23560000, -46640000, @r2, 'Av Y', 20, NULL, 'Cidade', 'SP');");

        private Dictionary<string, string> Paginas(string referencias = "")
        {
            var resultado = (PartialViewResult)new PontosDeParadaController().GetData(width: 800, mysql: Banco.Mysql, Empresas: "[" + frota.Empresa + "]",
                datainicio: "2024-03-15", datafim: "2024-03-15", veiculos: frota.Veiculos, referencias: referencias);
            // The key is the title's second space-separated word, the vehicle identifier.
            // ToDictionary throws if two pages give the same key.
            return ((IBaseViewModel)resultado.Model).getPages().ToDictionary(p => p.Title.Split(' ')[1], p => WebUtility.HtmlDecode(p.getGridHtml().ToHtmlString()));
        }

        [Fact]
        public void ListsEachVehiclesStopsOfTheWholeLastDayWithCountAndTimeStopped()
        {
            var paginas = Paginas();
            var v1 = paginas["V1-" + frota.Empresa];
            // V1: 08:00-08:30 plus 21:00-22:00 is 30 + 60 min = 01:30:00 over 2 stops. The 16
            // March stop is not counted.
            Assert.Contains("Numero de Paradas: 2 Tempo parado: 01:30:00", v1);
            // The address cell joins street and number, district, then city - UF.
            Assert.Contains("<td>Cliente A " + frota.Empresa + "</td><td align=\"center\" class=\"\">Rua X, 10, Centro, Cidade - SP</td>", v1);
            // The stop with no reference is labelled Parada desconhecida.
            Assert.Contains("<td>Parada desconhecida</td>", v1);
            Assert.Contains("Numero de Paradas: 1 Tempo parado: 00:10:00", paginas["V2-" + frota.Empresa]);

            // Filtering on reference R2 leaves only V2's page, since V1's R2 stop falls on 16
            // March.
            Assert.Equal(new[] { "V2-" + frota.Empresa }, Paginas(referencias: frota.R2.ToString()).Keys.ToArray());
        }

        [Fact]
        public void ParamsListTheCompanysOperationsAndGetVeiculosTheirVehicles()
        {
            var parametros = (IBaseViewModel)((ViewResult)new PontosDeParadaController().Index(mysql: Banco.Mysql, Empresas: "[" + frota.Empresa + "]")).Model;
            var operacoes = (List<SelectListItem>)parametros.dados["Operacoes"];
            // Exactly one operation and two references are expected, in the order shown.
            Assert.Equal(new[] { "Coleta " + frota.Empresa }, operacoes.Select(o => o.Text).ToArray());
            Assert.Equal(new[] { "Cliente A " + frota.Empresa, "Referência B " + frota.Empresa }, ((List<SelectListItem>)parametros.dados["referencias"]).Select(o => o.Text).ToArray());

            // The first operation's Value goes back as a JSON array to list its active vehicles.
            // Each item's Value is the vehicle code and its Text is identifier - description.
            var veiculos = (Dictionary<string, List<SelectListItem>>)new PontosDeParadaController().GetVeiculos(mysql: Banco.Mysql, Empresas: "[" + frota.Empresa + "]",
                tipo_veiculo: "ativos", operacoes: "[" + operacoes[0].Value + "]").Data;
            Assert.Equal(new[] { frota.V1 + ":V1-" + frota.Empresa + " - Caminhão Um", frota.V2 + ":V2-" + frota.Empresa + " - Caminhão Dois" },
                veiculos["veiculos"].Select(v => v.Value + ":" + v.Text).ToArray());
        }
    }
}
