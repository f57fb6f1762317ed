using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    public class FCVKMProdutidoImprodutivoTests
    {
        [Fact]
        public void CountsTheKmFromTheLastVisitBeforeTheTripAndToTheFirstAfterItAsUnproductive()
        {
            using (var fcv = new Fcv())
            {
                // bus E+1 leaves at 10:06 with 500 km; visits at 09:30 (490 km) and 10:30 (508 km): 10 + 8 unproductive km
                Banco.Executar(string.Format("INSERT INTO visitas (tipo, codigocliref, codigoveiculo, data_entrada, HODOMETRO) VALUES ('V', 0, {1}+1, '{0:yyyy-MM-dd} 09:30', 490), ('V', 0, {1}+1, '{0:yyyy-MM-dd} 10:30', 508);", fcv.Dia, fcv.E));

                var html = Fcv.Html(new FCVKMProdutidoImprodutivoController().GetData(mysql: Banco.Mysql, empresas: "[" + fcv.E + "]", dataInicio: fcv.Data, dataFim: fcv.Data,
                    veiculos: "[\"" + (fcv.E + 1) + "\"]", linhas: "[\"LB" + fcv.E + "\"]"));
                Assert.Contains("<td align=\"center\">V2-" + fcv.E + "</td><td align=\"Right\">18,000</td><td align=\"Right\">0,000</td>", html);
            }
        }
    }
}
