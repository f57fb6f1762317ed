/*
 * Builds the "Passageiros por FCV" report from passenger-count events (ApcEventos). Events are
 * grouped per vehicle and split into tables, one for each FCV (LinhasTabelas) whose realized
 * period covers them, plus tables of loose events that match no FCV. GetData reads the shared
 * filter (_filtro) through two specification builders, renders Grid objects and wraps them in one
 * page per vehicle; GenerateExcel and GeneratePDF call GetData(true). The Load* methods fill
 * filter dropdowns, and getAddress reverse-geocodes one event from its coordinates, saves the
 * result and updates a per-day request counter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Grid;
using Newtonsoft.Json;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid.Options;
using System.Net.Sockets;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class PassageirosPorFCVService : Services
    {
        /// <summary>
        /// Source of passenger events, used by GetData, LoadTerminais, LoadVeiculos and getAddress.
        /// getAddress also saves address fields back through it.
        /// </summary>
        private IRepository<ApcEventos> repositorio;
        private IRepository<LinhasTerminais> LinhasTerminais;
        /// <summary>
        /// Per-day counter rows read and written only by getAddress.
        /// </summary>
        private IRepository<RequisicoesGeocodeDiarias> requisicoesGeocodeDiarias;
        /// <summary>
        /// Shared filter state. Both specification builders read it, and LoadTerminais and
        /// LoadVeiculos write into it.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Leaves every repository and the filter null, so any data method called on this instance
        /// reaches a null field.
        /// </summary>
        public PassageirosPorFCVService()
        {

        }

        /// <summary>
        /// The only constructor that sets all three fields that GetData, LoadTerminais and
        /// LoadVeiculos read.
        /// </summary>
        public PassageirosPorFCVService(
            IRepository<ApcEventos> repo,
            IRepository<LinhasTerminais> linhasTerminais,
            IFiltro filtro
        )
        {
            repositorio = repo;
            LinhasTerminais = linhasTerminais;
            _filtro = filtro;
        }

        /// <summary>
        /// Sets what LoadFCV needs. repositorio stays null, so GetData and getAddress cannot run on
        /// this instance.
        /// </summary>
        public PassageirosPorFCVService(
            IRepository<LinhasTerminais> linhasTerminais,
            IFiltro filtro
        )
        {
            LinhasTerminais = linhasTerminais;
            _filtro = filtro;
        }

        /// <summary>
        /// Sets what getAddress needs. _filtro and LinhasTerminais stay null, so GetData and the
        /// Load* methods cannot run here.
        /// </summary>
        public PassageirosPorFCVService(
            IRepository<ApcEventos> repo,
            IRepository<RequisicoesGeocodeDiarias> requisicoesGeocodeDiarias)
        {
            repositorio = repo;
            this.requisicoesGeocodeDiarias = requisicoesGeocodeDiarias;
        }

        #region GetData
        /// <summary>
        /// export=true drops the map-link column and the clickable address links, so the same grids
        /// can feed Excel and PDF output. The result holds one page per vehicle that produced at
        /// least one table.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> pages = new List<IBaseViewModel>();

            // Loads every matching event at once. All grouping below happens in memory on this
            // list.
            List<ApcEventos> items = repositorio.Find(getEspecifications()).ToList();

            Expression<Func<LinhasTerminais, LinhasTabelas>> select = lt => lt.LinhasTabelas;
            // Projects each matching LinhasTerminais row to its LinhasTabelas. An FCV linked
            // through several terminal rows may appear more than once, and FirstOrDefault below
            // simply takes the first match.
            List<LinhasTabelas> linhastabelas = LinhasTerminais.Find<LinhasTabelas>(getEspecificationsLinhasTabelas(), select).ToList();

            List<string> fcvs = new List<string>();

            if (_filtro.CampoContemValor("fcvs"))
            {
                // A comma-separated list of LinhasTabelas codes, e.g. "12,15". When it is
                // non-empty, events with no FCV are dropped and only FCVs whose code is listed get
                // tables.
                fcvs = _filtro.PegarValorCampo("fcvs").Split(',').ToList();
            }

            // Distinct relies on the Veiculos instances compared here, so it collapses only
            // entries that Equals treats as the same vehicle.
            foreach (Veiculos veiculo in items.Select(x => x.Veiculos).Distinct())
            {
                List<Grid.Grid> grids = new List<Grid.Grid>();

                // Chronological order matters: whether a loose event opens a new table depends on
                // what the event just before it produced.
                List<ApcEventos> itemsVeiculo = items.Where(x => x.codigoveiculo.Equals(veiculo.codigo)).OrderBy(x => x.datahora).ToList();

                // Keeps only the FCVs whose terminal rows record this vehicle as the arriving
                // vehicle.
                List<LinhasTabelas> linhasTabelasFiltered = linhastabelas.Where(lt => lt.LinhasTerminais.Any(term => term.codigo_veiculo_chegada == veiculo.codigo)).ToList();

                // Codes of events already rendered or discarded. An FCV table renders every event
                // in its period at once, so later events from that period are skipped by the outer
                // loop.
                List<int> passageirosEventos = new List<int>();
                // first is true right after an FCV table was filled and false after a loose row.
                // Together with codigoLinhasTerminais it decides when a new table must start.
                bool first = false;
                bool isGridEmpty = true;
                int codigoLinhasTerminais = 0;
                Dashboard.Dominio.Interfaces.IBaseViewModel page = null;

                Grid.Grid grid = new Grid.Grid();
                // This single header row instance is attached to every grid built for this
                // vehicle.
                IRow header = new GridRow();
                header.AddCell(new GridTh()
                {
                    InnerHtml = "Terminal",
                    width = "230px"
                });
                // Outside export this header spans two cells: the address and the map link that
                // follows it in each row.
                header.AddCell(new GridTh()
                {
                    InnerHtml = "Referência/Endereço",
                    ColSpan = export ? 1 : 2
                });
                header.AddCell(new GridTh()
                {
                    InnerHtml = "Data/Hora",
                    width = "136px"
                });
                header.AddCell(new GridTh()
                {
                    InnerHtml = "Motorista",
                });
                header.AddCell(new GridTh()
                {
                    InnerHtml = "Nº de Passageiros",
                    width = "125px"
                });
                grid.addHeader(header);
                grid.CssClass = "tablePersonalBorda";
                grid.addAttributes("width", "100%");
                grid.addAttributes("style", "margin-top: 12px;");

                foreach (ApcEventos apc in itemsVeiculo)
                {
                    // The event matches an FCV only when the whole window from one minute before
                    // to one minute after it fits inside the FCV period. For example, with
                    // activation at 08:10, an event at 08:10:30 gives dataInicio 08:09:30, which
                    // is before activation, so the event is treated as loose.
                    DateTime dataInicio = apc.datahora.AddMinutes(-1);
                    DateTime dataFim = apc.datahora.AddMinutes(1);
                    if (!passageirosEventos.Contains(apc.codigo))
                    {
                        // An FCV with no realized end is treated as still open, so any event after
                        // its activation plus one minute matches it.
                        LinhasTabelas linhaTabela = linhasTabelasFiltered.FirstOrDefault(lt => lt.data_hora_ativacao <= dataInicio && (lt.data_hora_fim_realizado >= dataFim || !lt.data_hora_fim_realizado.HasValue) && lt.LinhasTerminais.Any(term => term.codigo_veiculo_chegada == veiculo.codigo));
                        if (linhaTabela == null)
                        {
                            // Loose events are shown only when no FCV filter is set. Otherwise
                            // they fall through to the final else and are discarded.
                            if (fcvs.Count.Equals(0))
                            {
                                // A loose event starts a new untitled table if the previous output
                                // was an FCV table, or if nothing has been written yet.
                                // Consecutive loose events share one table.
                                if (first || isGridEmpty)
                                {
                                    // The replaced grid is kept only if it received rows. The
                                    // initial grid created above the loop is simply dropped here.
                                    if (!isGridEmpty)
                                    {
                                        grids.Add(grid);
                                    }

                                    grid = new Grid.Grid();
                                    grid.addHeader(header);
                                    grid.CssClass = "tablePersonalBorda";
                                    grid.addAttributes("width", "100%");
                                    grid.addAttributes("style", "margin-top: 12px;");
                                }

                                IRow row = new GridRow();
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = (!string.IsNullOrEmpty(apc.terminal)) ? apc.terminal : "SEM TERMINAL"
                                });
                                // Builds an address such as "Rua X, 120, Centro, Cidade - UF",
                                // adding each part only when it is present. If the street is null
                                // but other parts exist, the string starts with ", ".
                                string endereco = apc.endereco;
                                if (apc.numero.HasValue)
                                {
                                    endereco += ", " + apc.numero;
                                }
                                if (!string.IsNullOrEmpty(apc.bairro))
                                {
                                    endereco += ", " + apc.bairro;
                                }
                                if (!string.IsNullOrEmpty(apc.cidade))
                                {
                                    endereco += ", " + apc.cidade;
                                }
                                if (!string.IsNullOrEmpty(apc.uf))
                                {
                                    endereco += " - " + apc.uf;
                                }
                                GridEvents events = new GridEvents();
                                string cssClass = "";
                                bool useHtml = false;
                                // With no stored address, outside export, the cell becomes a link.
                                // Its click handler receives the event code and the raw, unscaled
                                // stored coordinates, which matches the integer arguments that
                                // getAddress takes.
                                if (string.IsNullOrEmpty(endereco) && export == false)
                                {
                                    endereco = "<a href='#'>Endereço</a>";
                                    events.click = "getLatLong();";
                                    events.ID = apc.codigo.ToString();
                                    events.jsFunctionData = new Dictionary<string, string> {
                                        { "latitude", apc.latitude.ToString() },
                                        { "longitude", apc.longitude.ToString() }
                                    };
                                    events.useCss = false;
                                    useHtml = true;
                                }
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = endereco,
                                    gridEvents = events,
                                    CssClass = cssClass,
                                    Align = "center",
                                    useHtml = useHtml

                                });
                                // The map link gets coordinates scaled down by 1,000,000 and
                                // formatted with five decimals using en-US separators. For
                                // example, -23550520 becomes "-23.55052".
                                if (!export)
                                {
                                    GridEvents eventss = new GridEvents();
                                    eventss.click = "getLatLong();";
                                    eventss.ID = apc.codigo.ToString();
                                    eventss.useCss = false;
                                    NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
                                    string latitude = ((decimal)apc.latitude / 1000000).ToString("N5", (IFormatProvider)nfi);
                                    string longitude = ((decimal)apc.longitude / 1000000).ToString("N5", (IFormatProvider)nfi);
                                    eventss.jsFunctionData = new Dictionary<string, string> {
                                        { "latitude", latitude },
                                        { "longitude", longitude },
                                        { "mapa", "true" },
                                    };
                                    row.AddCell(new GridTd()
                                    {
                                        InnerHtml = "<a href='#'>Mapa</a>",
                                        gridEvents = eventss,
                                        Align = "center",
                                        useHtml = true,
                                    });
                                }
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = apc.datahora.ToString(),
                                    Align = "center"
                                });
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = apc.motorista,
                                });
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = apc.totalpessoas.ToString(),
                                    Align = "center"
                                });
                                grid.addRow(row);
                                // Resetting first means a following FCV match always opens a fresh
                                // titled table, even when it is the same FCV as before.
                                first = false;
                                passageirosEventos.Add(apc.codigo);
                                isGridEmpty = false;
                                continue;
                            }
                        }


                        if (linhaTabela != null)
                        {
                            if (fcvs.Count > 0)
                            {
                                // The FCV is filtered out, so this one event is marked as handled.
                                // Other events of the same FCV are tested again one by one as the
                                // loop reaches them.
                                if (!fcvs.Contains(linhaTabela.codigo.ToString()))
                                {
                                    passageirosEventos.Add(apc.codigo);
                                    continue;
                                }
                            }

                            // A new titled table starts unless the previous output was a table for
                            // this same FCV. When the FCV changes, the previous table is closed if
                            // it holds rows.
                            if (!first || !codigoLinhasTerminais.Equals(linhaTabela.codigo))
                            {
                                if (!isGridEmpty)
                                {
                                    grids.Add(grid);
                                }

                                grid = new Grid.Grid();
                                // Reads data_execucao.Value, so every FCV that reaches this line
                                // must have an execution date.
                                grid.gridTitle = "FCV: " + linhaTabela.identificador_linha + "/" + linhaTabela.identificador_tabela + "/" + linhaTabela.identificador_jornada + " - " + linhaTabela.descricao_linha + " - Data de Excecução: " + linhaTabela.data_execucao.Value.ToShortDateString();
                                // A missing realized end is printed as an empty string after
                                // "até".
                                grid.gridSubTitle = "Período de realização da FCV: " + linhaTabela.data_hora_ativacao.ToString() + " até " + linhaTabela.data_hora_fim_realizado.ToString();
                                grid.addHeader(header);
                                grid.CssClass = "tablePersonalBorda";
                                grid.addAttributes("width", "100%");
                            }

                            // Uses the full period from activation to realized end, not the ±1
                            // minute window. Events near its edges are therefore listed here even
                            // though they could not select this FCV, including events already
                            // rendered earlier as loose rows.
                            List<ApcEventos> itensEvento = itemsVeiculo.Where(a => a.datahora >= linhaTabela.data_hora_ativacao).ToList();
                            if (linhaTabela.data_hora_fim_realizado.HasValue)
                            {
                                itensEvento = itensEvento.Where(a => a.datahora <= linhaTabela.data_hora_fim_realizado).ToList();
                            }

                            // Each event in the period is added and marked as handled, so the
                            // outer loop skips them when it reaches them.
                            foreach (ApcEventos apc1 in itensEvento)
                            {
                                IRow row = new GridRow();
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = (!string.IsNullOrEmpty(apc1.terminal)) ? apc1.terminal : "SEM TERMINAL"
                                });
                                string endereco = apc1.endereco;
                                if (apc1.numero.HasValue)
                                {
                                    endereco += ", " + apc1.numero;
                                }
                                if (!string.IsNullOrEmpty(apc1.bairro))
                                {
                                    endereco += ", " + apc1.bairro;
                                }
                                if (!string.IsNullOrEmpty(apc1.cidade))
                                {
                                    endereco += ", " + apc1.cidade;
                                }
                                if (!string.IsNullOrEmpty(apc1.uf))
                                {
                                    endereco += " - " + apc1.uf;
                                }
                                GridEvents events = new GridEvents();
                                string cssClass = "";
                                bool useHtml = false;
                                if (string.IsNullOrEmpty(endereco) && export == false)
                                {
                                    endereco = "<a href='#'>Endereço</a>";
                                    events.click = "getLatLong();";
                                    events.ID = apc1.codigo.ToString();
                                    events.jsFunctionData = new Dictionary<string, string> {
                                        { "latitude", apc1.latitude.ToString() },
                                        { "longitude", apc1.longitude.ToString() }
                                    };
                                    events.useCss = false;
                                    useHtml = true;
                                }
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = endereco,
                                    gridEvents = events,
                                    CssClass = cssClass,
                                    Align = "center",
                                    useHtml = useHtml
                                });
                                if (!export)
                                {
                                    GridEvents eventss = new GridEvents();
                                    eventss.click = "getLatLong();";
                                    eventss.ID = apc1.codigo.ToString();
                                    eventss.useCss = false;
                                    NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
                                    string latitude = ((decimal)apc1.latitude / 1000000).ToString("N5", (IFormatProvider)nfi);
                                    string longitude = ((decimal)apc1.longitude / 1000000).ToString("N5", (IFormatProvider)nfi);
                                    eventss.jsFunctionData = new Dictionary<string, string> {
                                        { "latitude", latitude },
                                        { "longitude", longitude },
                                        { "mapa", "true" },
                                    };
                                    row.AddCell(new GridTd()
                                    {
                                        InnerHtml = "<a href='#'>Mapa</a>",
                                        gridEvents = eventss,
                                        Align = "center",
                                        useHtml = true,
                                    });
                                }
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = apc1.datahora.ToString(),
                                    Align = "center"
                                });
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = apc1.motorista,
                                });
                                row.AddCell(new GridTd()
                                {
                                    InnerHtml = apc1.totalpessoas.ToString(),
                                    Align = "center"
                                });
                                grid.addRow(row);
                                passageirosEventos.Add(apc1.codigo);
                            }
                            // Remembers that the last output was this FCV. If the next unhandled
                            // event matches the same FCV again, its rows continue in the same
                            // table.
                            first = true;
                            isGridEmpty = false;
                            codigoLinhasTerminais = linhaTabela.codigo;
                        }
                        else
                        {
                            // Reached only when a filter is set and no FCV matches: the event is
                            // discarded.
                            passageirosEventos.Add(apc.codigo);
                        }
                    }
                }

                // Adds the last open grid, which never gets added inside the loop.
                if (grid.hasRows())
                {
                    grids.Add(grid);
                }

                // A vehicle whose events were all discarded gets no page at all.
                if (grids.Count > 0)
                {
                    page = new BaseViewModel(grids);
                    // The page title follows the pattern "Veículo: <identificador> - <descricao>
                    // (<placa>)". The identificador also becomes the sheet name in Excel output.
                    page.Title = "Veículo: " + veiculo.identificador + " - " + veiculo.descricao + " (" + veiculo.placa + ")";
                    page.ExcelTabName = veiculo.identificador;
                    pages.Add(page);
                }
            }

            // Always returns a model, even when there are no pages. The "Titulo" entry sets the
            // report title.
            IViewModel model = new PagesBaseViewModel(pages);
            model.dados.Add("Titulo", "Passageiros por FCV");
            return model;
        }
        #endregion

        /// <summary>
        /// Builds the export variant of the report, with no map column or address links, writes it
        /// through the Excel helper and returns the URL path of the file it generated.
        /// </summary>
        public string GenerateExcel()
        {
            Excel excel = new Excel((IBaseViewModel)GetData(true), "PassageirosPorFCV");
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        #region GeneratePDF
        /// <summary>
        /// Uses the same export data as Excel and hands the PDF helper one HTML block per vehicle
        /// page.
        /// </summary>
        public string GeneratePDF()
        {
            IBaseViewModel model = (IBaseViewModel)GetData(true);

            List<IHtmlString> listOfHtmls = new List<IHtmlString>();
            // For each page, the h1 title comes first, then each grid with its title and subtitle
            // only when they are set, so untitled loose-event tables go straight into their table
            // HTML.
            foreach (IBaseViewModel pag in model.getPages())
            {
                string page = "<h1>" + pag.Title + "</h1>";
                foreach (Grid.Grid grid in pag.getGrids())
                {
                    if (!string.IsNullOrEmpty(grid.gridTitle))
                        page += grid.getGridTitle();
                    if (!string.IsNullOrEmpty(grid.gridSubTitle))
                        page += grid.getGridSubTitle();
                    page += grid.getHtml();
                }
                listOfHtmls.Add(new HtmlString(page));
            }

            // The CSS below styles the class names written into the HTML, such as
            // tablePersonalBorda on every grid and the title and subtitle divs.
            PDF pdf = new PDF(listOfHtmls);
            pdf.setFileName("PassageirosPorFCV");
            pdf.setHeader("Passageiros Por FCV");
            pdf.AddCss(@"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .divGridTitle {
                            width: 100%;
                            text-align: center;
                            font-size: 15px;
                            margin-top: 12px;
                        }

                        .divGridSubTitle {
                            width: 100%;
                            text-align: center;
                            font-size: 11px;
                        }

                        .tabHeader {
                            width:106%;
                        }

                        .tdFirst {
                            width:75%;
                            text-align: center;
                            font-size: 30px;
                        }

                        .tdSecound {
                            width: 25%;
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

                        thead tr {
                            border: 1px solid black;
                            background-color: #464949;
                            text-align:center;
                            color: #ffffff;
                        }

                        .tdData {
                            width: 79px;
                        }
                        .tablePersonalBorda tr {
                            height:20px;
                        }
                        .tableLegend {
                            margin-top: 15px;
                            margin-bottom: 15px;
                            width: 220px;
                        }

                        .tableLegend td {
                            border: 1px solid black;
                        }

                        .tableLegend .tableLegendTitle {
                            text-align: center;
                            background-color: #464949;
                            color: #ffffff;
                        }

                        .green {
                            text-align: center;
                            background-color: #a3d06d;
                            font-weight: bold;
                            color: #000000;
                        }

                        .lightGreen {
                            text-align: center;
                            background-color: #bce888;
                            font-weight: bold;
                            color: #000000;
                        }

                        .yellow {
                            text-align: center;
                            background-color: #f6f68b;
                            font-weight: bold;
                            color: #000000;
                        }

                        .lightRed {
                            text-align: center;
                            background-color: #fea199;
                            font-weight: bold;
                            color: #000000;
                        }

                        .red {
                            text-align: center;
                            background-color: #ff675b;
                            font-weight: bold;
                            color: #000000;
                        }

                        .textCenter {
                            text-align:center;
                        }");
            // Landscape orientation gives the wide five-column tables more room.
            pdf.setOrientation("landscape");
            pdf.GeneratePdf();

            return pdf.GetUrlPath();

        }
        #endregion

        public JsonResult GetFilter()
        {
            throw new NotSupportedException();
        }

        public void setTotalWidth(int width)
        {
        }

        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the event query. It always requires a vehicle code, so every event returned
        /// belongs to some vehicle.
        /// </summary>
        private IEspecificacao<ApcEventos> getEspecifications()
        {
            IEspecificacao<ApcEventos> especificacao = EspecificacaoApcEventos.CodigoVeiculoNotNull();
            // The date filter applies only with type "entre", using both values. Any other type
            // leaves the query without a date limit. Convert.ToDateTime parses with the current
            // culture.
            if (_filtro.CampoContemValor("data"))
            {
                String tipo = _filtro.PegarTipoFiltro("data");
                String dataInicio = _filtro.PegarValorCampo("data");
                if (tipo.Equals("entre"))
                {
                    String dataFim = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoApcEventos.DataEntre(Convert.ToDateTime(dataInicio), Convert.ToDateTime(dataFim)));
                }
            }
            if (_filtro.CampoContemValor("veiculos"))
            {
                String tipo = _filtro.PegarTipoFiltro("veiculos");
                String veiculos = _filtro.PegarValorCampo("veiculos");
                // Vehicles and terminals narrow the query only with type "selecionar". Their
                // values are comma-separated and passed through unparsed.
                if (tipo.Equals("selecionar"))
                {
                    List<String> ids = veiculos.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoApcEventos.ListaVeiculos(ids));
                }
            }
            if (_filtro.CampoContemValor("terminais"))
            {
                String tipo = _filtro.PegarTipoFiltro("terminais");
                String terminais = _filtro.PegarValorCampo("terminais");
                if (tipo.Equals("selecionar"))
                {
                    List<String> ids = terminais.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoApcEventos.ListaTerminais(ids));
                }
            }
            return especificacao;
        }

        /// <summary>
        /// Projection target for LoadFCV: the FCV code plus the fields shown in its dropdown text.
        /// </summary>
        public class LinhasTerminaisAux
        {
            public int codigo { get; set; }
            public string identificador_linha { get; set; }
            public string identificador_tabela { get; set; }
            public string identificador_jornada { get; set; }
            public string descricao { get; set; }
            public DateTime data_execucao { get; set; }
        }

        /// <summary>
        /// Projection target for LoadTerminais.
        /// </summary>
        public class TerminaisAux
        {
            public string identificador_terminal { get; set; }
            public string descricao_terminal { get; set; }
        }

        /// <summary>
        /// Projection target for LoadVeiculos, with the arriving vehicle's code and names.
        /// </summary>
        public class VeiculosAux
        {
            public int codigo { get; set; }
            public string identificador { get; set; }
            public string descricao { get; set; }
        }

        /// <summary>
        /// Builds the FCV query. It always starts from started FCVs that have an arriving vehicle,
        /// then adds each filter whose type matches.
        /// </summary>
        private IEspecificacao<LinhasTerminais> getEspecificationsLinhasTabelas()
        {
            IEspecificacao<LinhasTerminais> especificacao = EspecificacaoLinhasTerminais.LinhasIniciadas();
            especificacao = especificacao.And(EspecificacaoLinhasTerminais.CodigoVeiculoChegadaNotNull());
            if (_filtro.CampoContemValor("empresas"))
            {
                String tipo = _filtro.PegarTipoFiltro("empresas");
                String empresas = _filtro.PegarValorCampo("empresas");
                // Companies use type "lista" with a JSON integer array such as "[3,5]". An empty
                // array "[]" adds no restriction.
                if (tipo.Equals("lista"))
                {
                    List<int> ids = JsonConvert.DeserializeObject<List<int>>(empresas);
                    if (ids.Count() > 0)
                    {
                        especificacao = especificacao.And(EspecificacaoLinhasTerminais.ListaEmpresas(ids));
                    }
                }
            }
            if (_filtro.CampoContemValor("data"))
            {
                String tipo = _filtro.PegarTipoFiltro("data");
                String dataInicio = _filtro.PegarValorCampo("data");
                if (tipo.Equals("entre"))
                {
                    String dataFim = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoLinhasTerminais.DataEntre(Convert.ToDateTime(dataInicio), Convert.ToDateTime(dataFim)));
                }
            }
            // Here "fcvs" restricts the query only with type "selecionar". GetData, by contrast,
            // splits the same value whenever it is present, whatever its type.
            if (_filtro.CampoContemValor("fcvs"))
            {
                String tipo = _filtro.PegarTipoFiltro("fcvs");
                String fcvs = _filtro.PegarValorCampo("fcvs");
                if (tipo.Equals("selecionar"))
                {
                    List<String> ids = fcvs.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoLinhasTerminais.ListaFCVs(ids));
                }
            }
            if (_filtro.CampoContemValor("terminais"))
            {
                String tipo = _filtro.PegarTipoFiltro("terminais");
                String terminais = _filtro.PegarValorCampo("terminais");
                if (tipo.Equals("selecionar"))
                {
                    List<String> ids = terminais.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoLinhasTerminais.ListaTerminais(ids));
                }
            }
            if (_filtro.CampoContemValor("veiculos"))
            {
                String tipo = _filtro.PegarTipoFiltro("veiculos");
                String veiculos = _filtro.PegarValorCampo("veiculos");
                if (tipo.Equals("selecionar"))
                {
                    List<String> ids = veiculos.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoLinhasTerminais.ListaVeiculos(ids));
                }
            }
            return especificacao;
        }

        /// <summary>
        /// Lists the FCVs allowed by the current filter for the dropdown stored under key "fcv".
        /// Text looks like "101/2/1 - Centro - &lt;execution date&gt;" and Value is the
        /// LinhasTabelas code.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadFCV()
        {
            Dictionary<string, List<SelectListItem>> dicionario = new Dictionary<string, List<SelectListItem>>();

            // Casts inside the projection turn nullable columns into plain values, so a row with a
            // null code or execution date fails when the query runs.
            Expression<Func<LinhasTerminais, LinhasTerminaisAux>> selectTwo = x => new LinhasTerminaisAux
            {
                codigo = (int)x.codigo_linhas_tabelas,
                identificador_jornada = x.LinhasTabelas.identificador_jornada,
                identificador_linha = x.LinhasTabelas.identificador_linha,
                identificador_tabela = x.LinhasTabelas.identificador_tabela,
                descricao = x.LinhasTabelas.descricao_linha,
                data_execucao = (DateTime)x.LinhasTabelas.data_execucao
            };

            // Results are not deduplicated, so an FCV linked through several terminal rows is
            // listed once per row.
            List<SelectListItem> items = LinhasTerminais.Find<LinhasTerminaisAux>(getEspecificationsLinhasTabelas(), selectTwo)
                                                        .Select(x => new SelectListItem()
                                                        {
                                                            Text = x.identificador_linha + "/" + x.identificador_tabela + "/" + x.identificador_jornada + " - " + x.descricao + " - " + x.data_execucao,
                                                            Value = x.codigo.ToString()
                                                        }).ToList();


            dicionario.Add("fcv", items);

            return dicionario;
        }

        /// <summary>
        /// Lists the terminals for the dropdown stored under key "terminal". It first restricts the
        /// filter to the terminals that actually appear in matching events.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadTerminais()
        {
            Expression<Func<ApcEventos, string>> select = x => x.identificador_terminal;
            // The event query runs before the filter is changed, so any existing "terminais"
            // filter still applies here.
            List<string> selected = repositorio.Find<string>(getEspecifications(), select);

            // The identifiers are joined as found, duplicates included. The new "terminais" filter
            // then narrows the FCV query below and later calls on this filter.
            if (selected != null && selected.Count > 0)
            {
                _filtro.AddFiltro("terminais", String.Join(",", selected), String.Empty, "selecionar", "");
            }

            Dictionary<string, List<SelectListItem>> dicionario = new Dictionary<string, List<SelectListItem>>();

            Expression<Func<LinhasTerminais, TerminaisAux>> selectTwo = x => new TerminaisAux
            {
                identificador_terminal = x.identificador_terminal,
                descricao_terminal = x.descricao_terminal
            };

            // Text is the terminal description and Value its identifier. Duplicates are not
            // removed.
            List<SelectListItem> items = LinhasTerminais.Find<TerminaisAux>(getEspecificationsLinhasTabelas(), selectTwo)
                                                        .Select(x => new SelectListItem()
                                                        {
                                                            Text = x.descricao_terminal,
                                                            Value = x.identificador_terminal
                                                        }).ToList();

            dicionario.Add("terminal", items);

            return dicionario;
        }

        /// <summary>
        /// Same pattern as LoadTerminais, for vehicles. Event vehicle codes become a "veiculos"
        /// selecionar filter before the arriving vehicles are listed under key "veiculo".
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadVeiculos()
        {
            Expression<Func<ApcEventos, int>> select = x => x.codigoveiculo;
            List<int> selected = repositorio.Find<int>(getEspecifications(), select);

            // Codes are joined with commas, e.g. 4, 4, 9 becomes "4,4,9". The specification
            // builders read that format back by splitting on commas.
            if (selected != null && selected.Count > 0)
            {
                _filtro.AddFiltro("veiculos", String.Join(",", selected), String.Empty, "selecionar", "");
            }

            Dictionary<string, List<SelectListItem>> dicionario = new Dictionary<string, List<SelectListItem>>();

            Expression<Func<LinhasTerminais, VeiculosAux>> selectTwo = x => new VeiculosAux
            {
                codigo = (int)x.codigo_veiculo_chegada,
                identificador = x.VeiculoChegada.identificador,
                descricao = x.VeiculoChegada.descricao
            };

            // Value is the arriving vehicle code and Text is "<identificador> - <descricao>".
            List<SelectListItem> items = LinhasTerminais.Find<VeiculosAux>(getEspecificationsLinhasTabelas().And(EspecificacaoLinhasTerminais.CodigoVeiculoChegadaNotNull()), selectTwo)
                                                        .Select(x => new SelectListItem()
                                                        {
                                                            Text = x.identificador + " - " + x.descricao,
                                                            Value = x.codigo.ToString()
                                                        }).ToList();

            dicionario.Add("veiculo", items);

            return dicionario;
        }

        /// <summary>
        /// Fills in the address of event id from the given integer coordinates, saves it and
        /// returns it formatted as in GetData. An unknown id returns an empty string and changes
        /// nothing.
        /// </summary>
        public string getAddress(int id, int latitude, int longitude)
        {
            string address = string.Empty;
            bool usingExternal = false;
            ApcEventos apcEvento = repositorio.Find(EspecificacaoApcEventos.CodigoIgual(id)).FirstOrDefault();
            if (apcEvento == null)
            {
                return address;
            }

            // One counter row per calendar day. If none exists yet, a new row starting at 0 is
            // built here and inserted after the lookup.
            RequisicoesGeocodeDiarias requisicoes = requisicoesGeocodeDiarias.Find(EspecificacaoRequisicoesGeocodeDiarias.RqueisicaoPorData(DateTime.Now.Date)).FirstOrDefault();
            if (requisicoes == null)
            {
                requisicoes = new RequisicoesGeocodeDiarias();
                requisicoes.quantidade = 0;
                requisicoes.dia = DateTime.Now.Date;
            }

            Regex rgx = new Regex("[^0123456789]");
            // While today's counter is below 2500, the Geocode class is tried first. Any status
            // other than "OK", or a counter at or above 2500, switches to the socket server.
            if (requisicoes.quantidade < 2500)
            {
                Geocode geocode = new Geocode(latitude, longitude);
                GoogleGeoCodeResponse response = geocode.getAddressResponse();
                // Only the first result is read. Each component updates the event field tied to
                // its first matching type, in the order street number, route, neighborhood or
                // sublocality, locality, then state.
                if ("OK".Equals(response.status))
                {
                    //posso utilizar o servico
                    foreach (GoogleGeoCodeAddressComponent component in response.results[0].address_components)
                    {
                        if (component.types.Contains("street_number"))
                        {
                            // A ranged number keeps only its first part, and non-digits are then
                            // stripped. For example, "120-130" becomes 120, "12A" becomes 12, and
                            // a value with no digits leaves numero unchanged.
                            if (component.short_name.Contains("-"))
                            {
                                component.short_name = component.short_name.Split('-').First();
                            }

                            int numero;
                            bool parseHouseNumber = int.TryParse(rgx.Replace(component.short_name, ""), out numero);
                            if (parseHouseNumber)
                            {
                                apcEvento.numero = numero;
                            }
                        }
                        else if (component.types.Contains("route"))
                        {
                            apcEvento.endereco = component.short_name;
                        }
                        else if (component.types.Contains("neighborhood") || component.types.Contains("sublocality_level_1"))
                        {
                            apcEvento.bairro = component.short_name;
                        }
                        else if (component.types.Contains("locality"))
                        {
                            apcEvento.cidade = component.short_name;
                        }
                        else if (component.types.Contains("administrative_area_level_1"))
                        {
                            apcEvento.uf = component.short_name;
                        }
                    }
                }
                else
                {
                    //vai ter que utilizar o servico do maplink
                    usingExternal = true;
                }
            }
            else
            {
                usingExternal = true;
            }

            // Fallback over a raw TCP socket. Host, port and company code come from the web.config
            // app settings.
            if (usingExternal == true)
            {

                NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
                // Coordinates are scaled down by 1,000,000 with six decimals, e.g. -23550520 and
                // -46633309 give "-23.550520,-46.633309".
                string latitudeString = ((decimal)latitude / 1000000).ToString("N6", (IFormatProvider)nfi);
                string longitudeString = ((decimal)longitude / 1000000).ToString("N6", (IFormatProvider)nfi);
                string local = latitudeString + "," + longitudeString;
                // Fixed-width request: "End", the service name padded to 16 characters, the
                // company setting padded to 16, the payload length as five digits, then the
                // payload. For the example above the length field is "00021". PadRight does not
                // shorten values longer than 16.
                string message = "End" + "PontosDeParada".PadRight(16, ' ') + System.Web.Configuration.WebConfigurationManager.AppSettings["MAPLINK_SOCKET_EMPRESA"].PadRight(16, ' ') + local.Length.ToString().PadLeft(5, '0') + local;
                Int32 port = Convert.ToInt32(System.Web.Configuration.WebConfigurationManager.AppSettings["MAPLINK_SOCKET_PORT"]);
                TcpClient client = new TcpClient(System.Web.Configuration.WebConfigurationManager.AppSettings["MAPLINK_SOCKET_SERVER"], port);

                NetworkStream stream = client.GetStream();
                Byte[] data = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(message);

                stream.Write(data, 0, data.Length);

                // The reply is read as ISO-8859-1. Its first three characters are removed and the
                // rest is parsed as a flat JSON object of strings.
                Dictionary<string, string> dados = JsonConvert.DeserializeObject<Dictionary<string, string>>(GeocodeService.LerResposta(stream, System.Text.Encoding.GetEncoding("iso-8859-1")).Remove(0, 3));

                // Each key is read with the indexer, so a reply missing rua, numero, bairro,
                // cidade or estado throws KeyNotFoundException. A non-empty numero that is not an
                // integer makes Convert.ToInt32 throw.
                apcEvento.endereco = dados["rua"];
                if (!string.IsNullOrEmpty(dados["numero"]))
                {
                    apcEvento.numero = Convert.ToInt32(dados["numero"]);
                }
                apcEvento.bairro = dados["bairro"];
                apcEvento.cidade = dados["cidade"];
                apcEvento.uf = dados["estado"];

                //fecha conexão
                stream.Close();
                client.Close();
            };
            // Saves the address fields set by either path. The day counter is then incremented by
            // one, whichever service answered.
            repositorio.SaveChanges();
            requisicoes.quantidade += 1;
            // A code of 0 marks the counter row built above as new, so it is inserted before
            // saving. Existing rows are only updated.
            if (requisicoes.codigo.Equals(0))
            {
                requisicoesGeocodeDiarias.Insert(requisicoes);
            }
            requisicoesGeocodeDiarias.SaveChanges();
            // Formats the result with the same rules as the address cell in GetData, so the
            // returned text matches what the report shows once reloaded.
            address = apcEvento.endereco;
            if (apcEvento.numero.HasValue)
            {
                address += ", " + apcEvento.numero;
            }
            if (!string.IsNullOrEmpty(apcEvento.bairro))
            {
                address += ", " + apcEvento.bairro;
            }
            if (!string.IsNullOrEmpty(apcEvento.cidade))
            {
                address += ", " + apcEvento.cidade;
            }
            if (!string.IsNullOrEmpty(apcEvento.uf))
            {
                address += " - " + apcEvento.uf;
            }
            return address;
        }
    }
}
