/*
 * Checks that the query shapes the report services use translate and run on MariaDB. These are
 * specification Where clauses with First, Any and Count, projections and distinct results, GroupBy
 * aggregates, Contains over lists and paging. They also include string concatenation, date parts
 * and DbFunctions, nested Any over navigations, raw SQL and insert-then-update round trips. Most
 * tests call Seed to write vehicles and setores_realizados rows tagged with empresa, then read
 * them back through Repo on a new or shared context. DaEmpresa, or a similar filter, keeps other
 * tests' rows out.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Specifications.Relatorios;
using MySql.Data.MySqlClient;
using Xunit;

namespace RelatorioIntegracao.Tests.MariaDb
{
    // The LINQ shapes the report services run through ContextEntity + Repository<T>, on MariaDB through the EF6 provider
    // of stubs/MySql.Data.Entity. Each test seeds its own rows under a fresh codigoempresa (the marker its queries filter on).
    // Repositories are kept in a field: Repository<T>'s finalizer closes its context's connection, even under a running query.
    public class QueryShapeTests
    {
        /// <summary>
        /// Fixed day for seeded start times; only DatePartsAndDbFunctions also uses DateTime.Now.
        /// </summary>
        static readonly DateTime Dia = new DateTime(2024, 3, 15);

        /// <summary>
        /// Masking with 0x3fffffff clears the sign bit and keeps the value below 2^30, so the
        /// marker is a non-negative int, new for each instance and so for each test.
        /// </summary>
        readonly int empresa = Guid.NewGuid().GetHashCode() & 0x3fffffff;
        /// <summary>
        /// Typed as object because it holds repositories of several entity types.
        /// </summary>
        readonly List<object> repositorios = new List<object>();
        /// <summary>
        /// Codes of the vehicles inserted by the last Seed, in the order their descriptions were
        /// given.
        /// </summary>
        List<int> veiculos;

        /// <summary>
        /// Each call opens a new context on the ConnectionEntity connection string, so a repository
        /// built without a context reads what earlier SaveChanges calls wrote rather than tracked
        /// entities.
        /// </summary>
        static ContextEntity Context() { return new ContextEntity("ConnectionEntity"); }

        Repository<T> Repo<T>(ContextEntity context = null) where T : class
        {
            // Uses the given context or makes a new one; either way the repository is kept in
            // repositorios.
            var repo = new Repository<T>(context ?? Context());
            repositorios.Add(repo);
            return repo;
        }

        // Vehicles given as "identificador/placa[/descricao]"; setores_realizados rows as (vehicle index, start, odometer).
        void Seed(string[] placas, params Tuple<int, DateTime, int>[] realizados)
        {
            // One context serves both repositories, and the vehicles are saved first, so
            // vs[...].codigo holds each vehicle's database code when the setores_realizados rows
            // take it.
            var context = Context();
            // The third part is optional: "A/P1" gives a vehicle with a null descricao, which
            // StringConcatenation relies on.
            var vs = placas.Select(p => p.Split('/')).Select(p => new Veiculos
                { identificador = p[0], placa = p[1], descricao = p.Length > 2 ? p[2] : null, apagado = "F", codigoempresa = empresa }).ToList();
            var repoVeiculos = Repo<Veiculos>(context);
            vs.ForEach(repoVeiculos.Insert);
            repoVeiculos.SaveChanges();
            var repo = Repo<SetoresRealizados>(context);
            // Each run ends 30 hours after it starts and is executed on its start date;
            // DatePartsAndDbFunctions derives its day and hour differences from this.
            foreach (var r in realizados)
                repo.Insert(new SetoresRealizados { codigoempresa = empresa, codigoveiculo = vs[r.Item1].codigo, datahora_inicio = r.Item2,
                    datahora_fim = r.Item2.AddHours(30), data_execucao = r.Item2, hodometro = r.Item3 });
            repo.SaveChanges();
            // Read after SaveChanges, so the list holds the generated codes.
            veiculos = vs.Select(v => v.codigo).ToList();
        }

        static Tuple<int, DateTime, int> R(int veiculo, DateTime inicio, int hodometro) { return Tuple.Create(veiculo, inicio, hodometro); }

        /// <summary>
        /// Limits SetoresRealizados to this test's empresa; tests combine further specifications
        /// with it through And.
        /// </summary>
        Dashboard.Dominio.Interfaces.IEspecificacao<SetoresRealizados> DaEmpresa()
        {
            return EspecificacaoSetoresRealizados.ListaEmpresas(new List<int> { empresa });
        }

        [Fact]
        public void WhereWithSpecificationsAndFirstAnyCount()
        {
            // Rows are AB-1 on Dia at 08:00 (10) and Dia+3 (20), and XX-2 on Dia at 09:00 (30).
            // The test expects " ab " to match AB-1 despite case and spaces, and DataEntre drops
            // Dia+3, so only 10 remains.
            Seed(new[] { "AB-1/P1", "XX-2/P2" }, R(0, Dia.AddHours(8), 10), R(0, Dia.AddDays(3), 20), R(1, Dia.AddHours(9), 30));
            var spec = DaEmpresa().And(EspecificacaoSetoresRealizados.ContemIdentificador(" ab ")).And(EspecificacaoSetoresRealizados.DataEntre(Dia, Dia.AddDays(1)));
            var repo = Repo<SetoresRealizados>();

            Assert.Equal(new[] { 10 }, repo.Find(spec).Select(x => x.hodometro.Value).ToArray());
            Assert.Equal(3, repo.Find(DaEmpresa()).Count());
            Assert.True(repo.Find(DaEmpresa()).Any(x => x.hodometro == 30));
            Assert.False(repo.Find(spec).Any(x => x.hodometro == 30));
            // The latest start is Dia+3, whose hodometro is 20.
            Assert.Equal(20, repo.Find(DaEmpresa()).OrderByDescending(x => x.datahora_inicio).First().hodometro);
            Assert.Null(repo.Find(DaEmpresa()).FirstOrDefault(x => x.hodometro > 100));
        }

        [Fact]
        public void SelectProjectionAndDistinct()
        {
            Seed(new[] { "A/P1", "B/P2" }, R(0, Dia, 10), R(0, Dia.AddDays(1), 20), R(1, Dia, 30));
            var repo = Repo<SetoresRealizados>();

            // Three rows project to two (placa, codigoveiculo) pairs and two plates come back, so
            // Find with a selector is expected to return distinct values.
            var distintos = repo.Find(DaEmpresa(), x => new { x.Veiculos.placa, x.codigoveiculo });
            Assert.Equal(new[] { "P1", "P2" }, distintos.Select(x => x.placa).OrderBy(x => x).ToArray());
            // FindList keeps all three rows, since each projection carries its own codigo.
            Assert.Equal(3, repo.FindList(DaEmpresa(), x => new { x.codigo, x.Veiculos.placa }).Count);
            // List covers every vehicle in the table, other tests' included, hence the Intersect.
            Assert.Equal(new[] { "P1", "P2" }, Repo<Veiculos>().List(x => x.placa)
                .Intersect(new[] { "P1", "P2" }).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void GroupByWithCountAndSum()
        {
            Seed(new[] { "A/P1", "B/P2" }, R(0, Dia, 10), R(0, Dia.AddDays(1), 20), R(1, Dia, 30));
            var grupos = Repo<SetoresRealizados>().Find(DaEmpresa())
                .GroupBy(x => x.Veiculos.placa)
                .Select(g => new { placa = g.Key, n = g.Count(), km = g.Sum(x => x.hodometro), ultimo = g.Max(x => x.datahora_inicio) })
                .OrderBy(x => x.placa).ToList();

            // P1 has two runs, 10 + 20 = 30; P2 has one of 30. The latest start among P1's runs is
            // Dia+1.
            Assert.Equal(new[] { "P1:2:30", "P2:1:30" }, grupos.Select(g => g.placa + ":" + g.n + ":" + g.km).ToArray());
            Assert.Equal(Dia.AddDays(1), grupos[0].ultimo);
        }

        [Fact]
        public void ContainsList()
        {
            Seed(new[] { "A/P1", "B/P2", "C/P3" }, R(0, Dia, 10), R(1, Dia, 20), R(2, Dia, 30));
            var repo = Repo<SetoresRealizados>();
            // Vehicle codes are given as strings, to be matched against the integer codigoveiculo;
            // vehicles 0 and 2 give 10 and 30.
            var porCodigoTexto = DaEmpresa().And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(new List<string> { veiculos[0].ToString(), veiculos[2].ToString() }));
            // Lower-case b and c are expected to match identifiers B and C.
            var porIdentificador = DaEmpresa().And(EspecificacaoSetoresRealizados.ListaIdentificadores(new List<string> { "b", "c" }));

            Assert.Equal(new[] { 10, 30 }, repo.Find(porCodigoTexto).Select(x => x.hodometro.Value).OrderBy(x => x).ToArray());
            Assert.Equal(new[] { 20, 30 }, repo.Find(porIdentificador).Select(x => x.hodometro.Value).OrderBy(x => x).ToArray());
            Assert.Equal(new[] { "P2" }, Repo<Veiculos>().Find(EspecificacaoVeiculos.CarregarPorCodigos(new List<int> { veiculos[1] })).Select(x => x.placa).ToArray());
            // An empty list matches no row.
            Assert.Empty(repo.Find(DaEmpresa().And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(new List<string>()))).ToList());
        }

        [Fact]
        public void OrderBySkipTake()
        {
            // Inserted out of date order; sorted by start, the odometers read 10, 20, 30, 40.
            Seed(new[] { "A/P1" }, R(0, Dia.AddDays(3), 40), R(0, Dia, 10), R(0, Dia.AddDays(2), 30), R(0, Dia.AddDays(1), 20));
            var repo = Repo<SetoresRealizados>();
            var porData = repo.Find(DaEmpresa()).OrderBy(x => x.datahora_inicio);

            // Skip 1 then Take 2 over 10, 20, 30, 40 gives 20, 30; Skip 2 alone gives 30, 40.
            Assert.Equal(new[] { 20, 30 }, porData.Skip(1).Take(2).Select(x => x.hodometro.Value).ToArray());
            Assert.Equal(new[] { 30, 40 }, porData.Skip(2).Select(x => x.hodometro.Value).ToArray());
            // The descending odometer sort with codigo as a tie-breaker then Take 2 gives 40, 30.
            Assert.Equal(new[] { 40, 30 }, repo.Find(DaEmpresa()).OrderByDescending(x => x.hodometro).ThenBy(x => x.codigo).Take(2).Select(x => x.hodometro.Value).ToArray());
        }

        [Fact]
        public void StringConcatenation()
        {
            // No runs are seeded; the second vehicle has no descricao.
            Seed(new[] { "A/P1/Caminhao", "B/P2" });
            var repo = Repo<Veiculos>();
            var daEmpresa = EspecificacaoVeiculos.ListaEmpresas(new List<int> { empresa });

            // codigo.ToString() and the + concatenations run in the query; B's null descricao
            // comes out as an empty string, giving "B / P2 / ".
            var agrupadores = repo.FindList(daEmpresa, x => new { codigo = x.codigo.ToString(), descricao = x.identificador + " / " + x.placa + " / " + x.descricao });
            Assert.Equal(new[] { veiculos[0] + ":A / P1 / Caminhao", veiculos[1] + ":B / P2 / " },
                agrupadores.OrderBy(x => x.descricao).Select(x => x.codigo + ":" + x.descricao).ToArray());
            // Concatenation also works inside a Where comparison.
            Assert.Equal(new[] { "P2" }, repo.Find(daEmpresa).Where(x => x.identificador + "-" + x.placa == "B-P2").Select(x => x.placa).ToArray());
        }

        [Fact]
        public void DatePartsAndDbFunctions()
        {
            // The run started now is the one DataMes, the current-month filter, is expected to
            // keep.
            var agora = DateTime.Now;
            Seed(new[] { "A/P1" }, R(0, Dia.AddHours(22).AddMinutes(15), 10), R(0, Dia.AddDays(1), 20), R(0, agora, 30));
            var repo = Repo<SetoresRealizados>();

            // DataIgual(Dia) keeps the 22:15 start on that date and drops the one at midnight of
            // the next day.
            Assert.Equal(new[] { 10 }, repo.Find(DaEmpresa().And(EspecificacaoSetoresRealizados.DataIgual(Dia))).Select(x => x.hodometro.Value).ToArray());
            Assert.Equal(new[] { 30 }, repo.Find(DaEmpresa().And(EspecificacaoSetoresRealizados.DataMes())).Select(x => x.hodometro.Value).ToArray());
            var r = repo.Find(DaEmpresa()).Where(x => x.hodometro == 10).Select(x => new
            {
                x.datahora_inicio.Year, x.datahora_inicio.Month, x.datahora_inicio.Day, x.datahora_inicio.Hour, x.datahora_inicio.Minute,
                mais2Dias = DbFunctions.AddDays(x.datahora_inicio, 2),
                dia = DbFunctions.TruncateTime(x.datahora_inicio),
                dias = DbFunctions.DiffDays(x.datahora_inicio, x.datahora_fim),
                horas = DbFunctions.DiffHours(x.datahora_inicio, x.datahora_fim),
                meses = DbFunctions.DiffMonths(x.datahora_inicio, DbFunctions.AddMonths(x.datahora_inicio, 14)),
            }).Single();

            // Date parts come back as plain numbers, so the month reads 3, not 03.
            Assert.Equal("2024-3-15 22:15", r.Year + "-" + r.Month + "-" + r.Day + " " + r.Hour + ":" + r.Minute);
            Assert.Equal(Dia.AddDays(2).AddHours(22).AddMinutes(15), r.mais2Dias);
            Assert.Equal(Dia, r.dia);
            Assert.Equal(2, r.dias);    // 15th 22:15 -> 17th 04:15 crosses two midnights
            // datahora_fim is the start plus 30 hours, as Seed writes it.
            Assert.Equal(30, r.horas);
            // Adding 14 months and taking the month difference gives 14 back.
            Assert.Equal(14, r.meses);
            // The limit is Dia+1 01:00. Run 10 plus 2 hours is Dia+1 00:15, not after it. Run 20
            // plus 2 hours is Dia+1 02:00 and run 30 plus 2 hours is now + 2 hours, both after it,
            // so the count is 2.
            var limite = Dia.AddDays(1).AddHours(1);
            Assert.Equal(2, repo.Find(DaEmpresa()).Count(x => DbFunctions.AddHours(x.datahora_inicio, 2) > limite));
        }

        [Fact]
        public void AnyInsideAnyOverNavigations()
        {
            // Names end with the company number, which marks these people and projects as this
            // test's.
            Func<string, TfsPessoas> pessoa = nome => new TfsPessoas { nome = nome + " " + empresa };
            Func<TfsPessoas[], TfsSprint> sprint = ps => new TfsSprint { nome = "S", datainicio = Dia, datafim = Dia,
                TfsPessoaSprint = ps.Select(p => new TfsPessoaSprint { Pessoa = p }).ToList() };
            TfsPessoas ana = pessoa("Ana"), bruno = pessoa("Bruno");
            var repo = Repo<TfsProjetos>();
            // Project A has one sprint with Bruno and one with Ana and Bruno, B has a sprint with
            // Bruno only, and C has a sprint with nobody.
            repo.Insert(new TfsProjetos { nome = "A " + empresa, TfsSprints = new List<TfsSprint> { sprint(new[] { bruno }), sprint(new[] { ana, bruno }) } });
            repo.Insert(new TfsProjetos { nome = "B " + empresa, TfsSprints = new List<TfsSprint> { sprint(new[] { bruno }) } });
            repo.Insert(new TfsProjetos { nome = "C " + empresa, TfsSprints = new List<TfsSprint> { sprint(new TfsPessoas[0]) } });
            repo.SaveChanges();
            var marcados = EspecificacaoProjetos.ContemNome(" " + empresa);
            // Names are read sorted, then cut at the first space to drop the company suffix.
            Func<Dashboard.Dominio.Interfaces.IEspecificacao<TfsProjetos>, string[]> nomes = spec =>
                Repo<TfsProjetos>().Find(marcados.And(spec)).Select(x => x.nome).OrderBy(x => x).ToArray().Select(x => x.Split(' ')[0]).ToArray();

            // " ANA " plus empresa is expected to match Ana's full name despite case and spaces;
            // only A has Ana.
            Assert.Equal(new[] { "A" }, nomes(EspecificacaoProjetos.PessoaIgual(" ANA " + empresa)));
            // Only A has a sprint member other than Bruno.
            Assert.Equal(new[] { "A" }, nomes(EspecificacaoProjetos.PessoaDiferente("Bruno " + empresa)));
            // A lower-case part of a name is enough: A and B have Bruno, C has nobody.
            Assert.Equal(new[] { "A", "B" }, nomes(EspecificacaoProjetos.ContemPessoa("bruno")));
            // Any listed name may match; "x" matches nobody and Bruno's full name gives A and B.
            Assert.Equal(new[] { "A", "B" }, nomes(EspecificacaoProjetos.ListaPessoas(new List<string> { "x", "bruno " + empresa })));
        }

        /// <summary>
        /// MariaDB returns COUNT(*) as BIGINT and SUM over integers as DECIMAL, hence long and
        /// decimal.
        /// </summary>
        class PlacaTotal { public string placa { get; set; } public long n { get; set; } public decimal km { get; set; } }

        [Fact]
        public void SqlQueryPassesThrough()
        {
            Seed(new[] { "A/P1", "B/P2" }, R(0, Dia, 10), R(0, Dia, 20), R(1, Dia, 30));
            var context = Context();

            // SqlQuery maps the result columns onto PlacaTotal by name; the company goes in as a
            // MySqlParameter.
            var totais = context.Database.SqlQuery<PlacaTotal>(
                "SELECT v.placa, COUNT(*) AS n, SUM(s.hodometro) AS km FROM setores_realizados s JOIN veiculos v ON v.codigo = s.codigoveiculo " +
                "WHERE s.codigoempresa = @e GROUP BY v.placa ORDER BY v.placa", new MySqlParameter("@e", empresa)).ToList();
            Assert.Equal(new[] { "P1:2:30", "P2:1:30" }, totais.Select(t => t.placa + ":" + t.n + ":" + t.km).ToArray());
            // SqlToList takes the finished SQL text; empresa is an int, so concatenating it needs
            // no quotes.
            Assert.Equal(new[] { "P1", "P2" }, Repo<Veiculos>(context)
                .SqlToList("SELECT * FROM veiculos WHERE codigoempresa = " + empresa + " ORDER BY placa").Select(v => v.placa).ToArray());
        }

        [Fact]
        public void InsertAndSaveChanges()
        {
            var context = Context();
            var repo = Repo<Operacoes>(context);
            // A description with a quote and a backslash checks that both survive the round trip
            // unchanged.
            var operacao = new Operacoes { descricao = "Coleta 'a\\b'", codigoempresa = empresa, apagado = "F" };
            repo.Insert(operacao);
            repo.SaveChanges();
            // The generated code is on the entity once SaveChanges returns.
            Assert.True(operacao.codigo > 0);

            // The context still tracks the saved entity, so changing visivel and saving again
            // updates the row.
            operacao.visivel = "T";
            repo.SaveChanges();
            // A new repository and context read the row from the database, not the tracked entity.
            var lida = Repo<Operacoes>().Find(operacao.codigo);
            Assert.Equal("Coleta 'a\\b':T:" + empresa, lida.descricao + ":" + lida.visivel + ":" + lida.codigoempresa);
            // List with a predicate finds the same row by its quoted description.
            Assert.Equal(operacao.codigo, Repo<Operacoes>().List(x => x.descricao == "Coleta 'a\\b'" && x.codigoempresa == empresa).Single().codigo);
        }
    }
}
