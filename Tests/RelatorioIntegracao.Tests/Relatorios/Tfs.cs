/*
 * Shared data for the TFS report tests. The constructor seeds, in one MySQL batch, a project, two
 * people, two task levels, three sprints dated from NOW() and their work items, all named with the
 * marker M. Filtro builds the project filter, Texto flattens a report's pages into comparable
 * text, and N formats expected numbers. Test classes hold one instance as a field, so each test
 * seeds its own project.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // One TFS project named with a fresh marker M: Sprint 0 (finished, nothing done), Sprint 1 (finished: Ana 10 and Bruno 8
    // of capacity, 20 in all; Ana done 5 + 3 estimated/2 gained and returned, Bruno done 6 and 2 to do), Sprint 2 (current: Ana done 4).
    public class Tfs
    {
        /// <summary>
        /// From 100000 to 899999. Every seeded name carries it, so filters match only this
        /// instance's project and people.
        /// </summary>
        public readonly int M = new System.Random().Next(100000, 900000);

        public Tfs()
        {
            // Dates hang off NOW(), so Sprints 0 and 1 are finished when the tests run and Sprint
            // 2 is current. Ana's Sprint 1 points come to 5 + 2 = 7, with T2 counted at its 2
            // gained points. The sprint's total is 7 + 6 = 13 of 20.
            Banco.Executar(string.Format(@"
                INSERT INTO tfs_projetos (nome, deletado) VALUES ('Projeto {0}', 0); SET @p = LAST_INSERT_ID();
                INSERT INTO tfs_pessoas (nome) VALUES ('Ana {0}'); SET @a = LAST_INSERT_ID();
                INSERT INTO tfs_pessoas (nome) VALUES ('Bruno {0}'); SET @b = LAST_INSERT_ID();
                INSERT INTO tfs_niveis_tarefa (nome, pontosminimo, porcentagemperda, codigoprojeto) VALUES ('Facil {0}', 1, 10, @p); SET @n1 = LAST_INSERT_ID();
                INSERT INTO tfs_niveis_tarefa (nome, pontosminimo, porcentagemperda, codigoprojeto) VALUES ('Dificil {0}', 5, 20, @p); SET @n2 = LAST_INSERT_ID();
                INSERT INTO tfs_sprint (codigoprojeto, nome, datainicio, datafim, duracao, sprint_release, capacidadetotal) VALUES (@p, 'Sprint 0', NOW() - INTERVAL 40 DAY, NOW() - INTERVAL 26 DAY, 14, 'R1', 10); SET @s0 = LAST_INSERT_ID();
                INSERT INTO tfs_sprint (codigoprojeto, nome, datainicio, datafim, duracao, sprint_release, capacidadetotal) VALUES (@p, 'Sprint 1', NOW() - INTERVAL 20 DAY, NOW() - INTERVAL 6 DAY, 14, 'R1', 20); SET @s1 = LAST_INSERT_ID();
                INSERT INTO tfs_sprint (codigoprojeto, nome, datainicio, datafim, duracao, sprint_release, capacidadetotal) VALUES (@p, 'Sprint 2', NOW() - INTERVAL 5 DAY, NOW() + INTERVAL 9 DAY, 14, 'R1', 10); SET @s2 = LAST_INSERT_ID();
                INSERT INTO tfs_pessoa_sprint (codigopessoa, codigosprint, capacidade) VALUES (@b, @s0, 5), (@a, @s1, 10), (@b, @s1, 8), (@a, @s2, 10);
                INSERT INTO tfs_workitem (codigosprint, codigopessoa, titulo, estimado, codigonivel, devolvido, porcentagemperda, pontosperdidos, pontosganhos, status) VALUES
                    (@s0, @b, 'T0', 3, @n1, 0, 0, NULL, NULL, 'To Do'), (@s1, @a, 'T1', 5, @n1, 0, 0, NULL, NULL, 'Done'), (@s1, @a, 'T2', 3, @n2, 1, 50, 1, 2, 'Done'),
                    (@s1, @b, 'T3', 6, @n1, 0, 0, NULL, NULL, 'Done'), (@s1, @b, 'T4', 2, @n1, 0, 0, NULL, NULL, 'To Do'), (@s2, @a, 'T5', 4, @n2, 0, 0, NULL, NULL, 'Done');", M));
        }

        /// <summary>
        /// mais goes inside the JSON array, so it must start with a comma.
        /// </summary>
        public string Filtro(string mais = "")
        {
            return "[{\"CAMPO\":\"projeto\",\"OPERADOR\":\"igual\",\"VALOR1\":\"Projeto " + M + "\",\"VALOR2\":\"\",\"NOME\":\"Projeto\"}" + mais + "]";
        }

        // Each page as "# title / subtitle" and its grids' text, one '|' between cells.
        public static string Texto(ActionResult resultado)
        {
            // Tags become '|' before HTML decoding, so a decoded '<' is never taken for a tag.
            // Runs of '|' then collapse: <tr><td>A</td><td>B</td></tr> becomes |A|B|.
            return string.Concat(((IBaseViewModel)((ViewResult)resultado).Model).getPages().Select(p => "#" + p.Title + "/" + p.SubTitle +
                Regex.Replace(System.Web.HttpUtility.HtmlDecode(Regex.Replace(string.Concat(p.getGridsDictionary().Values.Select(g => g.getHtml().ToString())), "<[^>]+>", "|")), @"\|+", "|")));
        }

        /// <summary>
        /// Uses the current culture's N pattern, so expected strings hard-code no separator.
        /// </summary>
        public static string N(decimal valor)
        {
            return valor.ToString("N");
        }
    }
}
