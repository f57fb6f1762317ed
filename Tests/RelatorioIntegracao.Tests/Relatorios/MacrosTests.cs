/*
 * Seeds a macro session in MySQL plus a Firebird user-to-vehicle link, and checks two actions of
 * the macros controller. For each test instance, the constructor inserts an operation, two
 * vehicles in one control group, a driver, a realized sector keyed CH<empresa> and two notes of
 * that session. Firebird gets vehicle V1, linked to the GIS user that empresa, used here as the
 * dashboard user code, is mapped to. Dispose releases the Firebird database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using RelatorioIntegracao.Controllers;
using RelatorioIntegracao.Tests.Firebird;
using Xunit;

namespace RelatorioIntegracao.Tests.Relatorios
{
    // A macro session of vehicle V1: the driver's macro at 08:10 (odometer 1000.5) and a place at 09:40 (1012.25).
    // V1 and V2 are in the company's control group; the GIS user (Firebird) sees V1 only.
    public class MacrosTests : IDisposable
    {
        private readonly FirebirdDatabase firebird = new FirebirdDatabase();
        private readonly int empresa = new Random().Next(100000, 900000);

        public MacrosTests()
        {
            // pt-BR gives the comma decimal in 11,750.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            // V1's identifier ID-<Codigo(1)> is the same one inserted into the Firebird VEICULOS
            // table.
            Banco.Executar(string.Format(@"
                INSERT INTO operacoes (descricao, codigoempresa) VALUES ('Coleta {0}', {0}); SET @op = LAST_INSERT_ID();
                INSERT INTO veiculos (identificador, placa, codigoempresa) VALUES ('ID-{1}', 'AAA1111', {0}); SET @v1 = LAST_INSERT_ID();
                INSERT INTO veiculos (identificador, placa, codigoempresa) VALUES ('ID-{2}', 'BBB2222', {0}); SET @v2 = LAST_INSERT_ID();
                INSERT INTO grupos_controle_veiculos (codigoveiculo, codigooperacao, codigoempresa) VALUES (@v1, @op, {0}), (@v2, @op, {0});
                INSERT INTO vinculacao_usuarios_gis (CODIGO_USUARIO_GISEYES, CODIGO_USUARIO_DASHBOARD) VALUES ({3}, {0});
                INSERT INTO motoristas (codigo, codigoempresa, nome, matricula) VALUES ('RF{0}', {0}, 'Motorista {0}', 'M{0}');
                INSERT INTO setores_realizados (codigooperacao, codigoempresa, codigoveiculo, controle, datahora_inicio, datahora_fim, data_execucao, chave_estrangeira)
                    VALUES (@op, {0}, @v1, 'S{0}', '2024-01-10 08:00', '2024-01-10 12:00', '2024-01-10', 'CH{0}');
                INSERT INTO tabelas_repositorio (codigoveiculo, codigodispositivo, codigomacro, descricao_macro, sessao, descricao_campo, tipo_flag_campo,
                    descricao_valorvalido, valor, descricao_funcao, datahora, data_execucao, horimetro, hodometro, chave_estrangeira, tipo_apontamento, origem) VALUES
                    (@v1, 0, 1, 'Jornada', 'S{0}', 'Motorista', 'MOT', NULL, 'M{0}', 'Inicio', '2024-01-10 08:10', '2024-01-10', 3600, 1000.5, 'CH{0}', 'A', 1),
                    (@v1, 0, 1, 'Jornada', 'S{0}', 'Local', NULL, 'Garagem', 'G1', 'Inicio', '2024-01-10 09:40', '2024-01-10', 9000, 1012.25, 'CH{0}', 'A', 1);",
                empresa, firebird.Codigo(1), firebird.Codigo(2), firebird.Codigo(900)));
            firebird.Executar("INSERT INTO VEICULOS (CODIGO, IDENTIFICADOR) VALUES (@p0, @p1)", firebird.Codigo(1), "ID-" + firebird.Codigo(1));
            // Only V1 is linked to the GIS user; V2 has no link, so it must not be listed.
            firebird.Executar("INSERT INTO USUARIOS_GIS_VEICULOS (CODIGO_USUARIO_GIS, CODIGO_VEICULO) VALUES (@p0, @p1)", firebird.Codigo(900), firebird.Codigo(1));
        }

        public void Dispose() { firebird.Dispose(); }

        [Fact]
        public void GetDataListsTheSessionsNotesWithDistanceAndDuration()
        {
            // Passes CH<empresa>, the chave_estrangeira shared by the seeded sector and its notes.
            var resultado = (ViewResult)new MacrosController().GetData(mysql: Banco.Mysql, dataInicio: "10/01/2024", dataFim: "10/01/2024", macros: "CH" + empresa);

            // The single page's grid HTML holds the session's notes.
            var html = ((IBaseViewModel)resultado.Model).getPages().Single().getGridHtml().ToHtmlString();
            // The Motorista note's value M<empresa> is the driver's matricula, shown together with
            // the driver's name.
            Assert.Contains("M" + empresa + " - Motorista " + empresa, html);
            Assert.Contains("G1 - Garagem", html);
            // Distance between the two notes: 1012.25 - 1000.5 = 11.75 km, shown with three
            // decimals.
            Assert.Contains("11,750", html);
            // Duration from the 08:10 note to the 09:40 note.
            Assert.Contains("01:30:00", html);
        }

        [Fact]
        public void LoadVeiculosKeepsTheVehiclesTheGisUserSees()
        {
            // codigoUsuarioDashboard is empresa, the dashboard user seeded in
            // vinculacao_usuarios_gis.
            var veiculos = (Dictionary<string, List<SelectListItem>>)new MacrosController().LoadVeiculos(mysql: Banco.Mysql, Empresas: "[" + empresa + "]",
                codigoUsuarioDashboard: empresa).Data;

            // The text joins identifier, placa and operation description with " - ".
            Assert.Equal("ID-" + firebird.Codigo(1) + " - AAA1111 - Coleta " + empresa, veiculos["veiculos"].Single().Text);
        }
    }
}
