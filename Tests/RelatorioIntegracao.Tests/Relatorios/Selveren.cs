/*
 * Builds SQL text and filter JSON for the demand and task report tests, and reads their results
 * back. Each instance draws one code M, and Cadastros inserts the lookup rows under it. Demanda
 * and Tarefa insert rows pointing at M and save their new id in @d or @t. ApontamentoDemanda and
 * ApontamentoTarefa insert status changes that read that variable, so the pieces must be joined
 * into one batch in that order. Grid and Serie take the controllers' ViewResult apart.
 */
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // Rows of the demand and task reports: one set of lookups (macro setor, região, setor, bairro, tipo/sub tipo de serviço,
    // fiscal, usuário, equipe) whose codigo is a fresh marker M, the macro setor the tests' filtros select.
    public class Selveren
    {
        /// <summary>
        /// Shared by every row an instance builds; Next excludes the upper bound.
        /// </summary>
        public readonly int M = new System.Random().Next(100000, 400000);

        /// <summary>
        /// mais is pasted inside the array after the macro setor object, so it must start with a
        /// comma to add another filter.
        /// </summary>
        public string Filtro(string mais = "")
        {
            return "[{\"CAMPO\":\"macro_setor\",\"OPERADOR\":\"selecionar\",\"VALOR1\":\"" + M + "\",\"VALOR2\":\"\",\"NOME\":\"Macro Setor\"}" + mais + "]";
        }

        public string Cadastros()
        {
            // Substring(9) drops the 'selveren_' prefix, so selveren_regioes gets the description
            // 'regioes M'.
            return string.Join(" ", new[] { "selveren_macro_setores", "selveren_regioes", "selveren_setores", "selveren_bairros",
                "selveren_tipo_servico", "selveren_sub_tipo_servico", "selveren_equipes" }
                .Select(t => $"INSERT INTO {t} (codigo, descricao) VALUES ({M}, '{t.Substring(9)} {M}');")) +
                $" INSERT INTO fiscais (codigo, nome) VALUES ({M}, 'Fiscal {M}'); INSERT INTO usuarios (codigo, NOME) VALUES ({M}, 'Usuario {M}');";
        }

        /// <summary>
        /// Date parameters are raw SQL: a quoted literal, an expression such as NOW(), or NULL. sub
        /// replaces only the sub tipo code.
        /// </summary>
        public string Demanda(string origem, string abertura, string atribuido = "NULL", string fechamento = "NULL", string tempo = "NULL", int? sub = null, string dia = "NULL")
        {
            return "INSERT INTO demandas (codigo_macro_setor, codigo_setor, codigo_regiao, codigo_bairro, codigo_fiscal, codigo_tipo_servico, " +
                "codigo_sub_tipo_servico, codigo_responsavel, data_abertura, data_atribuido, data_fechamento, status, tempo_total, " +
                "servico_igual_apontamentos, sub_servico_igual_apontamentos, demanda_fechada, dia_semana, origem, prioridade, qtd_fotos) " +
                $"VALUES ({M}, {M}, {M}, {M}, {M}, {M}, {sub ?? M}, {M}, {abertura}, {atribuido}, {fechamento}, 'ABERTA', {tempo}, 0, 0, 0, {dia}, '{origem}', 'ALTA', 0); " +
                "SET @d = LAST_INSERT_ID(); ";
        }

        public string ApontamentoDemanda(string status, string data)
        {
            return "INSERT INTO demandas_apontamentos (codigo_demanda, codigo_fiscal, data, status, codigo_tipo_servico, codigo_sub_tipo_servico, " +
                $"servico_igual_fotos, sub_servico_igual_fotos, demanda_fechada) VALUES (@d, {M}, {data}, '{status}', {M}, {M}, 0, 0, 0); ";
        }

        /// <summary>
        /// Tasks are inserted as AGENDADA; equipe replaces only the team code, and fotos fills
        /// qtd_fotos.
        /// </summary>
        public string Tarefa(string inicio, string fim = "NULL", int tempo = 0, int? equipe = null, int fotos = 0)
        {
            return "INSERT INTO tarefas (codigo_macro_setor, codigo_setor, codigo_regiao, codigo_bairro, codigo_fiscal, codigo_equipe, " +
                "data_hora_inicio, data_hora_fim, status, qtd_apontamentos, qtd_fotos, tempo_total, tarefa_fechada) " +
                $"VALUES ({M}, {M}, {M}, {M}, {M}, {equipe ?? M}, {inicio}, {fim}, 'AGENDADA', 0, {fotos}, {tempo}, 0); SET @t = LAST_INSERT_ID(); ";
        }

        public string ApontamentoTarefa(string status, string data)
        {
            return "INSERT INTO tarefas_apontamentos (codigo_tarefa, codigo_macro_setor, codigo_setor, codigo_regiao, codigo_bairro, data, status, " +
                $"codigo_tipo_servico, codigo_sub_tipo_servico, qtd_fotos, tarefa_fechada) VALUES (@t, {M}, {M}, {M}, {M}, {data}, '{status}', {M}, {M}, 0, 0); ";
        }

        public static string Grid(ActionResult resultado)
        {
            // Casts to ViewResult, so a PartialViewResult would fail the cast.
            return ((IBaseViewModel)((ViewResult)resultado).Model).getGridHtml().ToHtmlString();
        }

        // The points of one series of the chart, "category=value" for the non-zero ones; null when the series is absent.
        public static string Serie(ActionResult resultado, string nome)
        {
            var grafico = ((IBaseViewModel)((ViewResult)resultado).Model).getGraph();
            var serie = grafico.Series.FirstOrDefault(s => s.Name == nome);
            // Pairs the first x axis's categories with the series points in order, dropping extra
            // items on either side, and skips pairs ending in '=0'; categories A and B with X
            // values 0 and 2 give 'B=2'.
            return serie == null ? null : string.Join(" ", grafico.XAxis[0].Categories.Zip(serie.Data, (c, p) => c + "=" + p.X).Where(t => !t.EndsWith("=0")));
        }
    }
}
