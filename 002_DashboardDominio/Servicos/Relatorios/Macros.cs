/*
 * Builds a vehicle macros report and the option lists its filter screen uses. The filter options
 * cover operations, vehicles, realized macros and macro field filters. Every specification builder
 * reads the shared request filter `_filtro` and composes conditions that the repositories use to
 * narrow their queries. `GetData` turns each matching realized-sector record into one grid page
 * through `CarregarInformacoesMacro`. That method bounds the record's time window with
 * `CarregarDataFim`, adds one row per repository entry with `AdicionarRegistro`, and closes with a
 * totals block. `GenerateExcel` and `GeneratePDF` render the output of `GetData`, while
 * `LoadMacros` uses `ValidaInsercaoMacro` to keep only records that have entries and are not
 * consecutive repeats.
 */
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class MacrosService : Services
    {
        /// <summary>
        /// Request filter read by every `GetEspecifications*` builder and handed to the Excel
        /// export, so filter keys used here must match those published by `GetFilter`.
        /// </summary>
        private readonly IFiltro _filtro;
        private readonly IRepository<Operacoes> _operacoes;
        private readonly IRepository<Coletores> _coletores;
        private readonly IRepository<Motoristas> _motoristas;
        private readonly IRepository<Configuracoes> _configuracoes;
        private readonly IRepository<SetoresRealizados> _setoresRealizados;
        private readonly IRepository<TabelasRepositorio> _tabelasRepositorio;
        private readonly IRepository<GruposControleVeiculos> _gruposControleVeiculos;
        private readonly IRepository<VinculacaoUsuarioGiseyes> _vinculacaoUsuarioGiseyes;
        private readonly System.Data.Entity.DbContext _context;

        public MacrosService(IRepository<TabelasRepositorio> tabelasRepositorio, IRepository<Motoristas> motoristas, IRepository<Coletores> coletores, IRepository<SetoresRealizados> setoresRealizados, IRepository<Configuracoes> configuracoes, IRepository<Operacoes> operacoes, IRepository<GruposControleVeiculos> gruposControleVeiculos, IRepository<VinculacaoUsuarioGiseyes> vinculacaoUsuarioGiseyes, IFiltro filtro, System.Data.Entity.DbContext context)
        {
            _filtro = filtro;
            _context = context;

            _operacoes = operacoes;
            _coletores = coletores;
            _motoristas = motoristas;
            _configuracoes = configuracoes;
            _setoresRealizados = setoresRealizados;
            _tabelasRepositorio = tabelasRepositorio;
            _gruposControleVeiculos = gruposControleVeiculos;
            _vinculacaoUsuarioGiseyes = vinculacaoUsuarioGiseyes;
        }

        /// <summary>
        /// Returns a view model whose "Operacoes" entry lists operations as description text with
        /// the code as value, restricted only by the "empresas" filter.
        /// </summary>
        public IViewModel GetParams()
        {
            Expression<Func<Operacoes, SelectListItem>> consulta = (o => new SelectListItem { Text = o.descricao, Value = o.codigo.ToString() });

            BaseViewModel result = new BaseViewModel
            {
                dados =
                {
                    { "Operacoes", _operacoes.Find(GetEspecificationsOperacaoes(), consulta) }
                }
            };

            return result;
        }

        /// <summary>
        /// Looks up the Giseyes user codes linked to the dashboard user and asks a Firebird
        /// procedure for that user's vehicles. Those vehicles' identifiers then narrow the
        /// vehicle-group query, on top of the empresas and operacoes filters.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadVeiculos(int codigoUsuarioDashboard)
        {
            string conString = WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"];

            List<VinculacaoUsuarioGiseyes> vinculacao = _vinculacaoUsuarioGiseyes.List().Where(x => x.CODIGO_USUARIO_DASHBOARD == codigoUsuarioDashboard).ToList();
            // Joins the linked codes into one comma-separated string, e.g. codes 5 and 9 become
            // "5, 9". Aggregate needs at least one element, which the Any() guard ensures.
            var codigoUsuarioGis = vinculacao != null && vinculacao.Any() ? vinculacao.Select(x => x.CODIGO_USUARIO_GISEYES.ToString()).Aggregate((a, b) => $"{a}, {b}") : null;

            Dictionary<string, object> parametros = new Dictionary<string, object>() { { "CODIGOUSUARIO_GIS", codigoUsuarioGis } };

            // With no linked user the procedure is not called and `veiculos` stays null, which
            // makes `GetEspecificationsGruposControle` skip the GIS vehicle restriction entirely.
            List<VeiculosFirebird> veiculos = vinculacao != null && vinculacao.Any() ? Util.ExecutarProcedure<VeiculosFirebird>(conString, "VEICULOS_USUARIO_GIS_DASHBOARD", parametros) : null;

            // Option text is "identifier - plate - operation description" and the value is the
            // vehicle code.
            Expression<Func<GruposControleVeiculos, SelectListItem>> consulta = (o => new SelectListItem() { Text = o.Veiculos.identificador + " - " + o.Veiculos.placa + " - " + o.Operacoes.descricao, Value = o.Veiculos.codigo.ToString() });

            Dictionary<string, List<SelectListItem>> dadosBanco = new Dictionary<string, List<SelectListItem>>
            {
                {
                    "veiculos", _gruposControleVeiculos.Find(GetEspecificationsGruposControle(veiculos), consulta)
                }
            };

            return dadosBanco;
        }

        /// <summary>
        /// Lists realized macros matching the filter as dropdown options whose value is the
        /// record's foreign key. Records are sorted by identifier, plate, session and start so that
        /// repeats of the same key end up next to each other.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadMacros()
        {
            var consulta = (Expression<Func<SetoresRealizados, MacrosAux>>)(x => new MacrosAux
            {
                CodigoVeiculo = x.codigoveiculo,
                Identificador = x.Veiculos.identificador,
                Placa = x.Veiculos.placa,
                DescricaoMacro = x.Operacoes.descricao,
                Sessao = x.controle,
                DataHora = x.datahora_inicio,
                DataHoraFim = x.datahora_fim,
                ChaveEstrangeira = x.chave_estrangeira
            });

            List<MacrosAux> macros = _setoresRealizados.Find(GetEspecificationsSetoresRealizados(), consulta).ToList();

            string nomeMacroTipoAnterior = string.Empty;
            var macrosInseridas = new List<MacrosAux>();

            foreach (var item in macros.OrderBy(x => x.Identificador).ThenBy(x => x.Placa).ThenBy(x => x.Sessao).ThenBy(x => x.DataHora))
            {
                // Key built from the operation description before it is replaced. It is stored as
                // the previous key even when the item is rejected, so a record right after a
                // rejected one with the same key is also rejected.
                string chaveAtual = $"{item.Identificador}{item.Placa}{item.DescricaoMacro}{item.Sessao}";
                // E.g. two records V1/ABC/Op1/S1 at 08:00 and 09:00: the second's key equals the
                // first's, so only the 08:00 one can be kept.
                Tuple<bool, string> inserir = ValidaInsercaoMacro(item, nomeMacroTipoAnterior);
                if (inserir.Item1)
                {
                    // The displayed description becomes the macro description of the first
                    // repository entry found for this record, not the operation description.
                    item.DescricaoMacro = inserir.Item2;
                    macrosInseridas.Add(item);
                }

                nomeMacroTipoAnterior = chaveAtual;
            }

            // Text follows "identifier (plate) - macro - session - start", e.g. "V1 (ABC) -
            // Partida - S1 - <start>".
            var codigosTransmissoes = macrosInseridas.Select(x => new SelectListItem()
            {
                Text = string.Format("{0} ({1}) - {2} - {3} - {4}", x.Identificador, x.Placa, x.DescricaoMacro, x.Sessao, x.DataHora),
                Value = x.ChaveEstrangeira
            }).ToList();


            // Keeps the first option for each distinct text, so records that differ only in
            // foreign key collapse into one option.
            codigosTransmissoes = codigosTransmissoes.GroupBy(x => x.Text).Select(x => x.First()).ToList();

            Dictionary<string, List<SelectListItem>> dadosBanco = new Dictionary<string, List<SelectListItem>>
            {
                {
                    "macros", codigosTransmissoes
                }
            };

            return dadosBanco;
        }

        /// <summary>
        /// Returns (keep, macro description). It loads repository entries with the item's foreign
        /// key whose time falls between the item's start and `CarregarDataFim`, inclusive at both
        /// ends. With no such entries it returns (false, "").
        /// </summary>
        private Tuple<bool, string> ValidaInsercaoMacro(MacrosAux item, string macroAnterior)
        {
            var dataFim = CarregarDataFim(item);
            var tabelasRepositorio = _tabelasRepositorio.List()
                .Where(x => x.chave_estrangeira == item.ChaveEstrangeira && (x.datahora >= item.DataHora && x.datahora <= dataFim)).ToList();

            if (tabelasRepositorio == null || !tabelasRepositorio.Any())
                return new Tuple<bool, string>(false, string.Empty);

            // Keep is true only when identifier+plate+operation+session differs from the previous
            // record's key passed in by `LoadMacros`.
            var retorno = (item.Identificador + item.Placa + item.DescricaoMacro + item.Sessao).Equals(macroAnterior) == false;
            return new Tuple<bool, string>(retorno, tabelasRepositorio.FirstOrDefault().descricao_macro);
        }

        /// <summary>
        /// Computes the end of a record's time window. The record's own end is used when present.
        /// Otherwise the end time of the next record of the same vehicle that starts later is used,
        /// falling back to now when there is no next record or it has no end.
        /// </summary>
        private DateTime CarregarDataFim(MacrosAux item)
        {
            DateTime dataFim = DateTime.Now;
            if (item.DataHoraFim == null)
            {
                // E.g. a record starting 08:00 with no end, followed by one starting 10:00 and
                // ending 11:00, gets a window ending at 11:00, not at 10:00.
                var proximoMacro = _setoresRealizados.List().AsQueryable()
                    .Where(x => x.datahora_inicio > item.DataHora && x.codigoveiculo == item.CodigoVeiculo)
                    .OrderBy(x => x.datahora_inicio).FirstOrDefault();
                if (proximoMacro != null)
                {
                    if (proximoMacro.datahora_fim != null)
                        dataFim = proximoMacro.datahora_fim.Value;
                }
            }
            else
                dataFim = item.DataHoraFim.Value;
            return dataFim;
        }

        /// <summary>
        /// Lists distinct macro/function/field combinations from the repository entries as filter
        /// options. The value "field-valid value" is what the "filtroMacros" filter later sends
        /// back.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadFiltrosMacros()
        {
            var consulta = (Expression<Func<TabelasRepositorio, FiltrosMacrosAux>>)(x => new FiltrosMacrosAux
            {
                DescricaoMacro = x.descricao_macro,
                DescricaoFuncao = x.descricao_funcao,
                DescricaoCampo = x.descricao_campo,
                DescricaoValorValido = x.descricao_valorvalido
            });

            var codigosTransmissoes = _tabelasRepositorio.Find(GetEspecifications(), consulta).Select(x =>
                new SelectListItem
                {
                    Text = $"{x.DescricaoMacro} - {x.DescricaoFuncao} - {x.DescricaoCampo}"
                           + $"{(string.IsNullOrEmpty(x.DescricaoValorValido) ? " " : $" - {x.DescricaoValorValido}")}",
                    Value = $"{x.DescricaoCampo}-{(string.IsNullOrEmpty(x.DescricaoValorValido) ? "" : x.DescricaoValorValido)}"
                }).ToList();

            // Removes options with repeated text, keeping the first one found.
            codigosTransmissoes = codigosTransmissoes.GroupBy(x => x.Text).Select(x => x.First()).ToList();

            Dictionary<string, List<SelectListItem>> dadosBanco = new Dictionary<string, List<SelectListItem>>
            {
                {
                    "macros", codigosTransmissoes
                }
            };

            return dadosBanco;
        }

        /// <summary>
        /// Produces one page per matching realized-sector record. Records whose window holds no
        /// repository entries add no page, so the result can be empty.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var setoresRealizados = _setoresRealizados.Find(GetEspecificationsSetoresRealizados()).ToList();
            var pages = new List<IBaseViewModel>();

            foreach (var setorRealizado in setoresRealizados)
                CarregarInformacoesMacro(setorRealizado, pages);

            PagesBaseViewModel resutls = new PagesBaseViewModel(pages)
            {
                dados = { { "Titulo", "Relatório de Macros" } }
            };

            return resutls;
        }

        /// <summary>
        /// Builds the grid page for one realized-sector record and appends it to `pages` only when
        /// entries exist. Rows are grouped under a header each time the function description
        /// changes, followed by a totals block.
        /// </summary>
        private void CarregarInformacoesMacro(SetoresRealizados setorRealizado, List<IBaseViewModel> pages)
        {
            var veiculo = setorRealizado.Veiculos;
            var grid = new Grid.Grid
            {
                gridName = $"Veículo {veiculo.identificador} ({veiculo.placa}) - Sessão {setorRealizado.controle}",
                CssClass = "tablePersonalBorda"
            };
            grid.addAttributes("width", "100%");

            var itemAux = new MacrosAux()
            {
                CodigoVeiculo = setorRealizado.codigoveiculo,
                Identificador = setorRealizado.Veiculos.identificador,
                Placa = setorRealizado.Veiculos.placa,
                DescricaoMacro = setorRealizado.Operacoes.descricao,
                Sessao = setorRealizado.controle,
                DataHora = setorRealizado.datahora_inicio,
                DataHoraFim = setorRealizado.datahora_fim,
                ChaveEstrangeira = setorRealizado.chave_estrangeira
            };
            var dataFim = CarregarDataFim(itemAux);

            // Entries must pass the general macro filter and also share this record's session and
            // vehicle code, with times inside [start, `dataFim`]. Ordering by code, then field
            // position, sets the row order and which entry counts as "next".
            var apontamentos = _tabelasRepositorio.Find(GetEspecifications())
                .Where(tr => tr.sessao.Equals(setorRealizado.controle) &&
                             tr.codigoveiculo.Equals(veiculo.codigo) &&
                             (tr.datahora >= setorRealizado.datahora_inicio && tr.datahora <= dataFim))
                .OrderBy(x => x.codigo).ThenBy(x => x.posicao_campo).ToList();

            if (apontamentos != null && apontamentos.Any())
            {
                var funcaoAnterior = string.Empty;
                var header = string.Empty;
                decimal hodometro = 0;
                decimal hodometroProximo = 0;
                var origem = string.Empty;
                var codigoOrigem = 0;
                decimal hodometroInicio = 0;
                int horimetroInicio = 0;
                decimal totalDistancia = 0;
                TimeSpan totalDuracao = TimeSpan.Zero;
                bool permiteEditar = false;

                foreach (var apontamento in apontamentos)
                {
                    // The following entry in the ordered list, or null for the last one; distance
                    // and duration are measured against it.
                    var proximo = apontamentos.ElementAtOrDefault(apontamentos.IndexOf(apontamento) + 1);

                    // A function change starts a new section with its own header. The stripe class
                    // is reset so the first row under each header is unstriped and rows alternate
                    // after that.
                    if (funcaoAnterior != apontamento.descricao_funcao)
                    {
                        AdicionarHeaderFuncao(apontamento.descricao_funcao, grid);
                        header = string.Empty;
                    }

                    AdicionarRegistro(grid, out hodometroProximo, out hodometro, apontamento, proximo, setorRealizado.Setores?.apelido, header);

                    funcaoAnterior = apontamento.descricao_funcao;
                    header = string.IsNullOrEmpty(header) ? "trPersonalCinza" : string.Empty;

                    if (hodometroInicio.Equals(decimal.Zero))
                        hodometroInicio = hodometro;

                    if (horimetroInicio.Equals(0))
                        horimetroInicio = apontamento.horimetro.Value;

                    // Totals add the gap from each entry to the next across the whole list,
                    // section breaks included, and the last entry adds nothing. E.g. odometers
                    // 100.5, 102.0, 105.25 give a distance of 4.75.
                    if (proximo != null)
                    {
                        totalDuracao += proximo.datahora - apontamento.datahora;
                        totalDistancia += hodometroProximo - hodometro;
                    }

                    // `origem` and `codigoOrigem` are overwritten on every pass, so the page title
                    // and editor link reflect the last entry.
                    origem = apontamento.tipo_apontamento.Equals("M") ? "Manual" : "Automática";
                    codigoOrigem = apontamento.origem;

                    // Also decided by the last entry: editing is allowed when the record has an
                    // end time, or when it has none and the last entry is more than one day old.
                    permiteEditar = setorRealizado.datahora_fim.HasValue || (!setorRealizado.datahora_fim.HasValue && apontamento.datahora < DateTime.Now.AddDays(-1));
                }

                // Totals go after all sections: a "TOTAIS" title row, a two-column header, then
                // the values.
                AdicionaLinhaTotaisTitulo(grid);
                AdicionarHeader(grid);
                AdicionaValoresTotais(grid, totalDuracao, totalDistancia);

                IBaseViewModel page = new BaseViewModel(grid);
                // Takes the first configuration that has an editor URL for the vehicle's company.
                var setor = _configuracoes.List().Where(x => x.editor_RD != null).FirstOrDefault(x => x.codigoempresa == veiculo.codigoempresa);

                // The link appends the record code and "&origem=<code>" to the configured URL. A
                // placeholder text is used when no URL is configured, and "Não finalizado" when
                // editing is not allowed.
                if (permiteEditar)
                    page.dados.Add("EditorRD", setor == null || string.IsNullOrEmpty(setor.editor_RD) ? "url_EditorRD_nao_cadastrada" : $"{setor.editor_RD}{setorRealizado.codigo}&origem={codigoOrigem}");
                else
                    page.dados.Add("EditorRD", "Não finalizado");

                // Status falls back to "Não encontrado" when the record has no approval status.
                page.Title = $"Veículo: {veiculo.identificador} ({veiculo.placa}) - Sessão: {setorRealizado.controle} - RD: {origem}" +
                    $" - Status: {(setorRealizado.status_homologacao == null ? "Não encontrado - " : $"{setorRealizado.status_homologacao} - ")}";

                pages.Add(page);
            }
        }

        /// <summary>
        /// Adds one seven-cell row in the same order as the column header from
        /// `AdicionarHeaderFuncao`. It also hands this entry's and the next entry's odometer back
        /// to the caller for the totals.
        /// </summary>
        private void AdicionarRegistro(Grid.Grid grid, out decimal hodometroProximo, out decimal hodometro, TabelasRepositorio apontamento, TabelasRepositorio proximo, string apelido, string classe)
        {
            var gridRow = new GridRow { CssClass = classe + " trPersonalBorda1" };

            gridRow.AddCell(new GridTd { InnerHtml = HttpUtility.HtmlEncode(apontamento.descricao_campo) });

            // Flags containing MOT or COLE replace the valid-value description with the driver or
            // collector name. SET replaces it with the sector nickname. This changes the loaded
            // entry object itself.
            if (apontamento.tipo_flag_campo != null && apontamento.tipo_flag_campo.Contains("MOT"))
                CarregarMotorista(apontamento);
            else if (apontamento.tipo_flag_campo != null && apontamento.tipo_flag_campo.Contains("COLE"))
                CarregarColetor(apontamento);
            else if (apontamento.tipo_flag_campo != null && apontamento.tipo_flag_campo.Contains("SET"))
                apontamento.descricao_valorvalido = apelido;
            // Shows "value - description" when a description exists, otherwise only the value.
            gridRow.AddCell(new GridTd { InnerHtml = HttpUtility.HtmlEncode(apontamento.descricao_valorvalido == null ? apontamento.valor : $"{apontamento.valor} - {apontamento.descricao_valorvalido}") });

            hodometro = 0;
            hodometroProximo = 0;

            hodometro = (decimal)apontamento.hodometro.Value;

            if (proximo != null)
                hodometroProximo = (decimal)proximo.hodometro.Value;

            // Distance to the next entry in three decimals. The last entry, or a zero gap, shows
            // the literal "0,000".
            var distancia = hodometroProximo - hodometro;
            gridRow.AddCell(new GridTd { InnerHtml = distancia.Equals(decimal.Zero) || proximo == null ? "0,000" : distancia.ToString("#0.000"), Align = "center" });
            gridRow.AddCell(new GridTd { InnerHtml = proximo == null ? "00:00:00" : (proximo.datahora - apontamento.datahora).ToString(), Align = "center" });
            gridRow.AddCell(new GridTd { InnerHtml = apontamento.datahora.ToString(), Align = "center" });
            // The comma between digit placeholders requests group separators, with at least two
            // integer digits.
            gridRow.AddCell(new GridTd { InnerHtml = hodometro.ToString("00,0.000"), Align = "center" });

            int horas = 0, minutos = 0, segundos = 0;

            // The hour meter is in seconds and is split into whole hours, minutes and seconds,
            // e.g. 3725 gives "01:02:05". PadLeft only pads, so 100 hours or more print three or
            // more digits.
            horas = (int)((Convert.ToDecimal(apontamento.horimetro.Value) / 3600));
            minutos = (int)((Convert.ToDecimal(apontamento.horimetro.Value) - (horas * 60 * 60)) / 60);
            segundos = (int)((Convert.ToDecimal(apontamento.horimetro.Value) - (horas * 60 * 60) - (minutos * 60)));
            
            gridRow.AddCell(new GridTd { InnerHtml = horas.ToString().PadLeft(2, '0') + ":" + minutos.ToString().PadLeft(2, '0') + ":" + segundos.ToString().PadLeft(2, '0'), Align = "center" });
            grid.addRow(gridRow);
        }

        /// <summary>
        /// Names the collector of the vehicle's company whose registration equals the entry value.
        /// When the vehicle has no company or nothing matches, it writes "Coletor não encontrado".
        /// </summary>
        private void CarregarColetor(TabelasRepositorio apontamento)
        {
            if (apontamento.Veiculos.codigoempresa != null)
            {
                apontamento.descricao_valorvalido = _coletores.List()
                                                        .Where(x => x.matricula != null && x.codigoempresa == apontamento.Veiculos.codigoempresa.Value && x.matricula.Equals(apontamento.valor))
                                                        .Select(x => x.nome)?.FirstOrDefault() ?? "Coletor não encontrado";
            }
            else
            {
                apontamento.descricao_valorvalido = "Coletor não encontrado";
            }
        }

        /// <summary>
        /// Same lookup as for collectors but against drivers, falling back to "Motorista não
        /// encontrado".
        /// </summary>
        private void CarregarMotorista(TabelasRepositorio apontamento)
        {
            if (apontamento.Veiculos.codigoempresa != null)
            {
                apontamento.descricao_valorvalido = _motoristas.List()
                                                            .Where(x => x.matricula != null && x.codigoempresa == apontamento.Veiculos.codigoempresa.Value && x.matricula.Equals(apontamento.valor))
                                                            .Select(x => x.nome).FirstOrDefault() ?? "Motorista não encontrado";
            }
            else
            {
                apontamento.descricao_valorvalido = "Motorista não encontrado";
            }
        }

        /// <summary>
        /// Adds a section title spanning all seven columns, then the column header whose order
        /// matches the cells written by `AdicionarRegistro`.
        /// </summary>
        private void AdicionarHeaderFuncao(string descricaoFuncao, Grid.Grid grid)
        {
            GridRow header = new GridRow();
            header.AddCell(new GridTd { InnerHtml = HttpUtility.HtmlEncode(descricaoFuncao), Align = "center", ColSpan = 7, CssClass = "tdDestaque" });
            grid.addRow(header);

            GridRow rowGrid = new GridRow { CssClass = "trHeader" };
            rowGrid.AddCell(new GridTd { InnerHtml = "Campo", Align = "center" });
            rowGrid.AddCell(new GridTd { InnerHtml = "Valor", Align = "center" });
            rowGrid.AddCell(new GridTd { InnerHtml = "Distância (Km)", Align = "center" });
            rowGrid.AddCell(new GridTd { InnerHtml = "Duração", Align = "center" });
            rowGrid.AddCell(new GridTd { InnerHtml = "Data Hora", Align = "center" });
            rowGrid.AddCell(new GridTd { InnerHtml = "Hodômetro", Align = "center" });
            rowGrid.AddCell(new GridTd { InnerHtml = "Horímetro", Align = "center" });

            grid.addRow(rowGrid);
        }

        private void AdicionaLinhaTotaisTitulo(Grid.Grid grid)
        {
            GridRow header = new GridRow();
            header.AddCell(new GridTd { InnerHtml = "TOTAIS", Align = "center", ColSpan = 7, CssClass = "tdDestaque" });
            grid.addRow(header);
        }

        /// <summary>
        /// The blank five-column cell pushes the total headers into the sixth and seventh columns
        /// of the grid.
        /// </summary>
        private void AdicionarHeader(Grid.Grid grid)
        {
            GridRow header = new GridRow { CssClass = "trHeader" };
            header.AddCell(new GridTd { ColSpan = 5 });
            header.AddCell(new GridTd { InnerHtml = "Distância (Km)", Align = "center" });
            header.AddCell(new GridTd { InnerHtml = "Duração", Align = "center" });

            grid.addRow(header);
        }

        /// <summary>
        /// Total distance uses the same three-decimal format and literal "0,000" for zero as the
        /// rows, and total duration prints as a TimeSpan.
        /// </summary>
        private void AdicionaValoresTotais(Grid.Grid grid, TimeSpan totalDuracao, decimal totalDistancia)
        {
            GridRow row = new GridRow { CssClass = " trPersonalBorda1" };

            row.AddCell(new GridTd { ColSpan = 5 });
            row.AddCell(new GridTd { InnerHtml = totalDistancia.Equals(decimal.Zero) ? "0,000" : totalDistancia.ToString("#0.000"), Align = "center" });
            row.AddCell(new GridTd { InnerHtml = totalDuracao.ToString(), Align = "center" });

            grid.addRow(row);
        }

        /// <summary>
        /// Publishes the filters the report screen offers. Their CAMPO keys "filtroMacros",
        /// "macros" and "dataSetores" are the keys read by the specification builders.
        /// </summary>
        public JsonResult GetFilter()
        {
            var model = new FiltroJson();

            model.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "filtroMacros",
                NOMEAMIGAVEL = "Filtro Macro",
                TIPO = "texto"
            });

            model.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macros",
                NOMEAMIGAVEL = "Macro",
                TIPO = "texto"
            });

            model.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "dataSetores",
                NOMEAMIGAVEL = "Período",
                TIPO = "data"
            });

            return model.GetJson();
        }

        /// <summary>
        /// Exports all report pages with the current filter and filter definitions, and returns the
        /// generated file's URL.
        /// </summary>
        public string GenerateExcel()
        {
            var excel = new Excel((IBaseViewModel)GetData(true), "Macros", "", true, _filtro, GetFilter(), false);
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            var data = (PagesBaseViewModel)GetData(true);
            var pages = new List<IHtmlString>();

            foreach (var page in data.getPages())
            {
                // Each page becomes an encoded title heading followed by its grid HTML. The CSS
                // below styles the classes the grid rows and table use.
                var html = new HtmlString($"<h1>{HttpUtility.HtmlEncode(page.Title)}</h1>" + page.getGridHtml());
                pages.Add(html);
            }

            var pdf = new PDF(pages);
            pdf.setFileName("Macros");
            pdf.setHeader("Macros");

            pdf.AddCss(@"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .trPersonalCinza {
                            background-color: #D8D8D8;
                        }

                        .tablePersonalBorda {
                            border-collapse: collapse;
                            width:100%;
                            font-family:arial;
                            font-size:12px;
                        }
                        .tdData {
                            width: 79px;
                        }
                        .tablePersonalBorda tr {
                            height:20px;
                        }");
            pdf.setOrientation("landscape");
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Starts from entries with a non-null code and ANDs one condition for each filter that has
        /// a value, splitting list values on commas. For "dataSetores" only the "entre" range is
        /// applied here; other date types add nothing.
        /// </summary>
        private IEspecificacao<TabelasRepositorio> GetEspecifications()
        {
            var spec = EspecificacaoTabelasRepositorio.CodigoNotNull();

            if (_filtro.CampoContemValor("macros"))
            {
                var macros = _filtro.PegarValorCampo("macros").Split(',').ToList();
                spec = spec.And(EspecificacaoTabelasRepositorio.ListaMacros(macros));
            }

            if (_filtro.CampoContemValor("filtroMacros"))
            {
                var macros = _filtro.PegarValorCampo("filtroMacros").Split(',').ToList();
                spec = spec.And(EspecificacaoTabelasRepositorio.ListaSessaoMacros(macros));
            }

            if (_filtro.CampoContemValor("chaves"))
            {
                var chaves = _filtro.PegarValorCampo("chaves").Split(',').ToList();
                spec = spec.And(EspecificacaoTabelasRepositorio.ChavesContem(chaves));
            }

            if (_filtro.CampoContemValor("veiculos"))
            {
                var veiculos = _filtro.PegarValorCampo("veiculos").Split(',').ToList();
                spec = spec.And(EspecificacaoTabelasRepositorio.ListaVeiculos(veiculos));
            }

            if (_filtro.CampoContemValor("dataSetores"))
            {
                var tipoData = _filtro.PegarTipoFiltro("dataSetores");
                var dataInicio = _filtro.PegarValorCampo("dataSetores");

                if (tipoData.Equals("entre"))
                {
                    var data1 = _filtro.PegarValor2Campo("dataSetores");
                    // Both dates are parsed with Convert.ToDateTime, so their format follows the
                    // current culture.
                    spec = spec.And(EspecificacaoTabelasRepositorio.DataEntre(Convert.ToDateTime(dataInicio), Convert.ToDateTime(data1)));
                }
            }

            return spec;
        }

        /// <summary>
        /// Applies the company restriction only for the "lista" filter type, whose value is a JSON
        /// int array such as "[1,4]". An empty array adds no condition.
        /// </summary>
        private IEspecificacao<Operacoes> GetEspecificationsOperacaoes()
        {
            var spec = EspecificacaoOperacao.CodigoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipagemFiltro = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                switch (tipagemFiltro)
                {
                    case "lista":
                        List<int> lista = JsonConvert.DeserializeObject<List<int>>(valor);

                        if (lista.Count > 0)
                            spec = spec.And(EspecificacaoOperacao.ListaEmpresas(lista));
                        break;
                }
            }

            return spec;
        }

        /// <summary>
        /// Composes company and operation restrictions, plus a vehicle-identifier restriction when
        /// the caller passes the GIS vehicle list. Operations are a comma-separated list, unlike
        /// companies, which are JSON.
        /// </summary>
        private IEspecificacao<GruposControleVeiculos> GetEspecificationsGruposControle(List<VeiculosFirebird> veiculosVinculacaoGis = null)
        {
            var spec = EspecificacaoGrupoControleVeiculos.CodigoNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipagemFiltro = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                switch (tipagemFiltro)
                {
                    case "lista":
                        List<int> lista = JsonConvert.DeserializeObject<List<int>>(valor);

                        if (lista.Count > 0)
                            spec = spec.And(EspecificacaoGrupoControleVeiculos.ListaEmpresas(lista));
                        break;
                }
            }

            if (_filtro.CampoContemValor("operacoes"))
            {
                var tipagemFiltro = _filtro.PegarTipoFiltro("operacoes");
                var valor = _filtro.PegarValorCampo("operacoes");

                switch (tipagemFiltro)
                {
                    case "lista":
                        List<string> lista = valor.Split(',').ToList();

                        if (lista.Count > 0)
                            spec = spec.And(EspecificacaoGrupoControleVeiculos.ListaOperacoes(lista));
                        break;
                }
            }

            // A non-null but empty GIS list still adds the identifier condition, with no
            // identifiers in it.
            if (veiculosVinculacaoGis != null)
            {
                List<string> lista = veiculosVinculacaoGis.Select(x => x.Identificador).ToList();
                spec = spec.And(EspecificacaoGrupoControleVeiculos.VeiculosGiseyes(lista));
            }

            return spec;
        }

        /// <summary>
        /// Starts with no condition and either adopts or ANDs each filter present. Returns null
        /// when none of "macros", a "dataSetores" of type "entre" or "hoje", or "veiculos" is set.
        /// </summary>
        private IEspecificacao<SetoresRealizados> GetEspecificationsSetoresRealizados()
        {
            IEspecificacao<SetoresRealizados> spec = null;

            if (_filtro.CampoContemValor("macros"))
                spec = EspecificacaoSetoresRealizados.ListaMacros(_filtro.PegarValorCampo("macros").Split(',').ToList());

            if (_filtro.CampoContemValor("dataSetores"))
            {
                var tipoData = _filtro.PegarTipoFiltro("dataSetores");
                var dataInicio = _filtro.PegarValorCampo("dataSetores");

                if (tipoData.Equals("entre"))
                {
                    var data1 = _filtro.PegarValor2Campo("dataSetores");
                    var spec1 = EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(dataInicio), Convert.ToDateTime(data1));
                    // Unlike `GetEspecifications`, this builder also accepts the "hoje" date type.
                    spec = spec != null ? spec.And(spec1) : spec1;
                }
                else if (tipoData.Equals("hoje"))
                {
                    var spec1 = EspecificacaoSetoresRealizados.DataHoje();
                    spec = spec != null ? spec.And(spec1) : spec1;
                }
            }

            if (_filtro.CampoContemValor("veiculos"))
            {
                var spec1 = EspecificacaoSetoresRealizados.ListaCodigoVeiculos(_filtro.PegarValorCampo("veiculos").Split(',').ToList());
                spec = spec != null ? spec.And(spec1) : spec1;
            }

            return spec;
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        public void setTotalWidth(int width)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Flattened view of a realized-sector record that lets `LoadMacros` and
        /// `CarregarInformacoesMacro` share `CarregarDataFim` and `ValidaInsercaoMacro`.
        /// </summary>
        public class MacrosAux
        {
            public int CodigoVeiculo { get; set; }
            public string Identificador { get; set; }
            public string Placa { get; set; }
            public string DescricaoMacro { get; set; }
            public string Sessao { get; set; }
            public DateTime DataHora { get; set; }
            public DateTime? DataHoraFim { get; set; }
            public string ChaveEstrangeira { get; set; }
        }
        /// <summary>
        /// Projection of repository entries used only to build the `LoadFiltrosMacros` options.
        /// </summary>
        public class FiltrosMacrosAux
        {
            public string DescricaoMacro { get; set; }
            public string DescricaoFuncao { get; set; }
            public string DescricaoCampo { get; set; }
            public string DescricaoValorValido { get; set; }
        }
    }
}
