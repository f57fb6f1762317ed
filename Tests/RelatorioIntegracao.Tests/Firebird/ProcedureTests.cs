/*
 * Runs Firebird stored procedures through Util.ExecutarProcedure<T> on a throwaway database and
 * checks the rows they return, mapped into the class given as T. Each test seeds rows with plain
 * INSERTs through db, then calls Proc with a procedure name and a parameter dictionary. It asserts
 * on ordering, filtering and every mapped column. The assertions treat db.Codigo(n) as db.Marca +
 * n, so results from procedures that return whole tables are narrowed to codes in Marca's
 * thousand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Xunit;

namespace RelatorioIntegracao.Tests.Firebird
{
    // Util.ExecutarProcedure<T> reading the stored procedures of 001_DashboardContexto/Schema/firebird.sql into the classes
    // and with the parameters (names, order, value types) its callers in 002 use.
    public class ProcedureTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own FirebirdDatabase,
        /// which Dispose releases afterwards.
        /// </summary>
        readonly FirebirdDatabase db = new FirebirdDatabase();

        public void Dispose() { db.Dispose(); }

        /// <summary>
        /// Keeps each call down to the procedure name, the result class and the parameters; the
        /// connection string is the static one, not read from db.
        /// </summary>
        static List<T> Proc<T>(string nome, Dictionary<string, object> parametros)
        {
            return Util.ExecutarProcedure<T>(FirebirdDatabase.ConnectionString, nome, parametros);
        }

        /// <summary>
        /// Seeds one vehicle with code Codigo(n), identifier ID-n and plate ABCn; company and
        /// operation also go through Codigo, so tests name them by small numbers such as 501.
        /// </summary>
        void Veiculo(int n, string descricao, int empresa, int operacao)
        {
            db.Executar("INSERT INTO VEICULOS (CODIGO, DESCRICAO, IDENTIFICADOR, PLACA, CODIGO_EMPRESA, CODIGO_OPERACAO) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                db.Codigo(n), descricao, "ID-" + n, "ABC" + n, db.Codigo(empresa), db.Codigo(operacao));
        }

        [Fact]
        public void HistoricoDashboardGivesThePositionsOfTheVehicleInThePeriod()
        {
            var dia = new DateTime(2024, 3, 15);
            Veiculo(1, "Caminhão 1", 500, 600);
            Veiculo(2, "Caminhão 2", 500, 600);
            const string insert = "INSERT INTO HISTORICO (CODIGO_VEICULO, DATAHORA, VELOCIDADE, LATITUDE, LONGITUDE, ENDERECO, MOTORISTA) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)";
            // Vehicle 1's 8:10 position is inserted before its 8:00 one to test ordering, and its
            // 10:00 position lies outside the 8:00 to 9:00 window; vehicle 2's 8:05 position is
            // inside the window but belongs to another vehicle.
            db.Executar(insert, db.Codigo(1), dia.AddHours(8).AddMinutes(10), 42, -23561300, -46656000, null, "José");
            db.Executar(insert, db.Codigo(1), dia.AddHours(8), 0, -25428900, -49267100, "Rua XV de Novembro, 700", null);
            db.Executar(insert, db.Codigo(1), dia.AddHours(10), 50, 1, 2, null, null);
            db.Executar(insert, db.Codigo(2), dia.AddHours(8).AddMinutes(5), 60, 3, 4, null, null);

            // as PontosDeHistorico.GetData passes them: the vehicle code as the filter's text, then the two dates
            var pontos = Proc<HistoricoFirebird>("HISTORICO_DASHBOARD", new Dictionary<string, object>
                { { "CODIGO_VEICULO", db.Codigo(1).ToString() }, { "DATA_INI", dia.AddHours(8) }, { "DATA_FIM", dia.AddHours(9) } });

            // Only vehicle 1's two positions inside the window come back, ordered by time even
            // though they were inserted the other way round.
            Assert.Equal(new[] { dia.AddHours(8), dia.AddHours(8).AddMinutes(10) }, pontos.Select(p => p.datahora).ToArray());
            Assert.All(pontos, p => Assert.Equal(db.Codigo(1), p.codigoveiculo));
            Assert.All(pontos, p => Assert.Equal("Caminhão 1", p.veiculo));
            Assert.Equal(new[] { 0, 42 }, pontos.Select(p => p.velocidade).ToArray());
            Assert.Equal(new[] { -25428900, -23561300 }, pontos.Select(p => p.latitude).ToArray());
            Assert.Equal(new[] { -49267100, -46656000 }, pontos.Select(p => p.longitude).ToArray());
            Assert.Equal(new[] { "Rua XV de Novembro, 700", null }, pontos.Select(p => p.endereco).ToArray());
            Assert.Equal(new[] { null, "José" }, pontos.Select(p => p.motorista).ToArray());
            // The flag follows the stored address: the 8:00 row, which has one, reads T; the 8:10
            // row, with a null address, reads F.
            Assert.Equal(new[] { "T", "F" }, pontos.Select(p => p.georeferenciado).ToArray());
        }

        [Fact]
        public void VeiculosProceduresGiveTheVehiclesOfTheCompaniesOperationsAndGisUsers()
        {
            // Descriptions go in as B, A, C, so the results' order shows the sorting; vehicle 3
            // shares operation 602 with vehicle 2 but not its company.
            Veiculo(1, "B", 501, 601);
            Veiculo(2, "A", 502, 602);
            Veiculo(3, "C", 503, 602);
            db.Executar("INSERT INTO USUARIOS_GIS_VEICULOS (CODIGO_USUARIO_GIS, CODIGO_VEICULO) VALUES (@p0, @p1)", db.Codigo(700), db.Codigo(3));
            db.Executar("INSERT INTO USUARIOS_GIS_VEICULOS (CODIGO_USUARIO_GIS, CODIGO_VEICULO) VALUES (@p0, @p1)", db.Codigo(701), db.Codigo(1));

            // The company and GIS-user filters take several codes as one comma-separated string,
            // the latter with a space after the comma; the operation filter takes one code as
            // text.
            var porEmpresa = Proc<VeiculosFirebird>("VEICULOS_DASHBOARD", new Dictionary<string, object> { { "CODIGO_EMPRESA", db.Codigo(501) + "," + db.Codigo(502) } });
            var porOperacao = Proc<VeiculosFirebird>("VEICULOS_DASHBOARD_OPERACAO", new Dictionary<string, object> { { "CODIGO_OPERACAO", db.Codigo(602).ToString() } });
            var doUsuario = Proc<VeiculosFirebird>("VEICULOS_USUARIO_GIS_DASHBOARD", new Dictionary<string, object> { { "CODIGOUSUARIO_GIS", db.Codigo(700) + ", " + db.Codigo(701) } });

            // Companies 501 and 502 give vehicles 2 and 1, sorted by description A then B; vehicle
            // 3, in company 503, is left out.
            Assert.Equal(new[] { db.Codigo(2), db.Codigo(1) }, porEmpresa.Select(v => v.codigo).ToArray());
            Assert.Equal(new[] { "A", "B" }, porEmpresa.Select(v => v.Descricao).ToArray());
            Assert.Equal(new[] { "ID-2", "ID-1" }, porEmpresa.Select(v => v.Identificador).ToArray());
            Assert.Equal(new[] { "A", "C" }, porOperacao.Select(v => v.Descricao).ToArray());
            // GIS users 700 and 701 are linked to vehicles 3 and 1, which come back as B, C.
            Assert.Equal(new[] { "B", "C" }, doUsuario.Select(v => v.Descricao).ToArray());
        }

        [Fact]
        public void SetoresRotasAndTheirStretches()
        {
            db.Executar("INSERT INTO MACROSETORES (CODIGO, DESCRICAO) VALUES (@p0, @p1)", db.Codigo(1), "Macro Norte");
            // Setor 11 has no macro-sector, so the stretches of its route have a null
            // DescMacroSetor; CODIGO_EMPRESA is a plain 7 or 8, not passed through Codigo.
            db.Executar("INSERT INTO SETORES (CODIGO, DESCRICAO, CODIGO_EMPRESA, CODIGO_MACROSETOR) VALUES (@p0, @p1, @p2, @p3)", db.Codigo(10), "Setor 10", 7, db.Codigo(1));
            db.Executar("INSERT INTO SETORES (CODIGO, DESCRICAO, CODIGO_EMPRESA, CODIGO_MACROSETOR) VALUES (@p0, @p1, @p2, @p3)", db.Codigo(11), "Setor 11", 8, null);
            const string rota = "INSERT INTO SETORESROTAS (CODIGO, DESCRICAO, CODIGO_SETOR) VALUES (@p0, @p1, @p2)";
            db.Executar(rota, db.Codigo(20), "Rota 20", db.Codigo(10));
            db.Executar(rota, db.Codigo(21), "Rota 21", db.Codigo(10));
            db.Executar(rota, db.Codigo(22), "Rota 22", db.Codigo(11));
            const string trecho = "INSERT INTO SETORESROTAS_TRECHOS (CODIGO_ROTA, SEQUENCIA, RUA, TRANSVERSAL_INICIO, TRANSVERSAL_FIM, DISTANCIA, INSTRUCAO, TIPO, LATITUDE, LONGITUDE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)";
            // Route 20's sequence 2 goes in before sequence 1, and route 22 before 21, so the
            // results show the stretches sorted by route then sequence.
            db.Executar(trecho, db.Codigo(20), 2, "Rua B", "Rua A", "Rua C", 120, "Siga", "coleta", -23550000L, -46630000L);
            db.Executar(trecho, db.Codigo(20), 1, "Rua A", null, "Rua B", 80, "Inicie", "deslocamento", null, null);
            db.Executar(trecho, db.Codigo(22), 1, "Rua Z", null, null, 10, "Inicie", "coleta", null, null);
            db.Executar(trecho, db.Codigo(21), 1, "Rua Y", null, null, 10, "Inicie", "coleta", null, null);

            // The procedure takes no parameters and returns every sector in the table, hence the
            // filter on db.Marca's thousand.
            var setores = Proc<SetoresFirebird>("SETORES_GIS_DASHBOARD", new Dictionary<string, object>()).Where(s => s.Codigo / 1000 == db.Marca / 1000).ToList();
            // RotasPlanejadas (ProjetoAPP) reads the same procedure into SetoresRotasFirebird
            var comoRotas = Proc<SetoresRotasFirebird>("SETORES_GIS_DASHBOARD", new Dictionary<string, object>()).Where(s => s.Codigo / 1000 == db.Marca / 1000).ToList();
            var rotasDoSetor = Proc<SetoresRotasFirebird>("SETORESROTAS_GIS_DASHBOARD", new Dictionary<string, object> { { "codigosetor", db.Codigo(10).ToString() } });
            // A codigosetor of -1, an int rather than text, returns the routes of every sector;
            // three of them are this test's.
            var todasRotas = Proc<SetoresRotasFirebird>("SETORESROTAS_GIS_DASHBOARD", new Dictionary<string, object> { { "codigosetor", -1 } });
            // strsetores is a JSON array of route codes written as strings, here routes 20 and 22.
            var trechos = Proc<SetoresRotasTrechosFirebird>("DADOSSETORESROTAS_GIS_DASHBOARD",
                new Dictionary<string, object> { { "strsetores", "[\"" + db.Codigo(20) + "\",\"" + db.Codigo(22) + "\"]" } });

            Assert.Equal(new[] { "Setor 10:7", "Setor 11:8" }, setores.Select(s => s.Descricao + ":" + s.CodigoEmpresa).ToArray());
            Assert.Equal(new[] { db.Codigo(10), db.Codigo(11) }, comoRotas.Select(s => s.Codigo).ToArray());
            Assert.Equal(new[] { "Rota 20", "Rota 21" }, rotasDoSetor.Select(r => r.Descricao).ToArray());
            Assert.Equal(3, todasRotas.Count(r => r.Codigo / 1000 == db.Marca / 1000));
            // Codes are shown minus db.Marca: route 20's stretches 1 and 2, then route 22's; route
            // 21 was not asked for.
            Assert.Equal(new[] { "20:1:Rua A", "20:2:Rua B", "22:1:Rua Z" }, trechos.Select(t => (t.CodigoRota - db.Marca) + ":" + t.Sequencia + ":" + t.Rua).ToArray());
            // trechos[1] is route 20, sequence 2, the stretch with every column set, so it checks
            // the joined macro-sector, sector and route names together with the stretch's own
            // columns.
            var t2 = trechos[1];
            Assert.Equal(new[] { "Macro Norte", "Setor 10", "Rota 20", "Rua A", "Rua C", "Siga", "coleta" },
                new[] { t2.DescMacroSetor, t2.DescSetor, t2.Descricao, t2.Transversal_Inicio, t2.Transversal_Fim, t2.Instrucao, t2.tipo });
            Assert.Equal(120, t2.distancia);
            // trechos[2] is route 22 of Setor 11, whose missing macro-sector must come back as
            // null.
            Assert.Null(trechos[2].DescMacroSetor);
        }
    }
}
