/*
 * Seeds one bus, three line runs (two today, one 40 days back) and their terminal legs under a
 * random company code. It then asks the consumption ranking for lines today and flattens the grid
 * HTML into pipe-separated text to check the rank order.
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
    public class RankingConsumoTests
    {
        /// <summary>
        /// Next's exclusive upper bound keeps the code in 100000..899999, apart from other runs.
        /// </summary>
        private readonly int e = new Random().Next(100000, 900000);

        [Fact]
        public void RanksTodaysLinesByKilometresPerLitre()
        {
            // Today: line 1 runs 12 km on 4 l and 4 km on 4 l (and 5 km with no consumption), line 2 runs 6 km on 2 l; 40 days ago line 2 ran 90 km on 1 l.
            Banco.Executar(string.Format(@"
                INSERT INTO veiculos (identificador, tipo_veiculo, codigoempresa) VALUES ('V1-{0}', 'ONIBUS{0}', {0}); SET @v1 = LAST_INSERT_ID();
                INSERT INTO linhas_tabelas (codigoempresa, identificador_linha, descricao_linha, data_execucao, codigo_linha, data_hora_insercao, datahora_ultimo_historico, datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado)
                    VALUES ({0}, 'L{0}', 'Centro', CURDATE(), {0}1, NOW(), NOW(), NOW(), 0, 0); SET @l1 = LAST_INSERT_ID();
                INSERT INTO linhas_tabelas (codigoempresa, identificador_linha, descricao_linha, data_execucao, codigo_linha, data_hora_insercao, datahora_ultimo_historico, datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado)
                    VALUES ({0}, 'L{0}', 'Bairro', CURDATE(), {0}2, NOW(), NOW(), NOW(), 0, 0); SET @l2 = LAST_INSERT_ID();
                INSERT INTO linhas_tabelas (codigoempresa, identificador_linha, descricao_linha, data_execucao, codigo_linha, data_hora_insercao, datahora_ultimo_historico, datahora_ultimo_historico_envio, tempo_real_previsto, tempo_real_realizado)
                    VALUES ({0}, 'L{0}', 'Bairro', CURDATE() - INTERVAL 40 DAY, {0}2, NOW(), NOW(), NOW(), 0, 0); SET @l0 = LAST_INSERT_ID();
                INSERT INTO linhas_terminais (codigo, codigo_pai, diferenca_chegada, diferenca_saida, codigo_linha, consumo, DISTANCIA_PERCORRIDA, codigo_veiculo_chegada) VALUES
                    (1, @l1, 0, 0, {0}1, 4, 12000, @v1), (2, @l1, 0, 0, {0}1, 4, 4000, @v1), (3, @l1, 0, 0, {0}1, 0, 5000, @v1),
                    (1, @l2, 0, 0, {0}2, 2, 6000, @v1), (1, @l0, 0, 0, {0}2, 1, 90000, @v1);", e));

            // subtipo1 filters on the vehicle type 'ONIBUS' + e. subtipo2 filters on the two line
            // codes made by appending 1 and 2 to e.
            var resultado = (PartialViewResult)new RankingConsumoController().GetData(width: 800, mysql: Banco.Mysql, Empresas: "[" + e + "]", tipo: "linhas",
                tipodata: "hoje", diaSemana: "[]", subtipo1: "[\"ONIBUS" + e + "\"]", subtipo2: "[\"" + e + "1\",\"" + e + "2\"]");

            var html = string.Concat(((IBaseViewModel)resultado.Model).getPages().Select(p => p.getGridHtml().ToHtmlString()));
            // Tags become pipes and runs of pipes collapse, leaving the cell texts separated by
            // single pipes.
            var texto = Regex.Replace(Regex.Replace(html, "<[^>]+>", "|"), @"\|+", "|");
            // Bairro: 6000 m on 2 l gives 6 km and 3 km/l, ranked first. Centro: 12000 + 4000 m on
            // 8 l gives 16 km and 2 km/l. The 5000 m leg with zero consumption is left out, and
            // the 90 km run from 40 days back is outside today.
            Assert.Contains("|1|L" + e + " Bairro|" + 6f.ToString("0.00") + " km|" + 3f.ToString("0.00") + " km/l|2|L" + e + " Centro|" + 16f.ToString("0.00") + " km|" + 2f.ToString("0.00") + " km/l|", texto);
        }
    }
}
