/*
 * Builds a visit history report grouped by vehicle and renders it as on-screen pages, an Excel
 * file or a PDF. getEspecifications turns the current filter values into one combined
 * specification. GetData runs that specification through the repository and emits one grid page
 * for each distinct vehicle, with a row per visit and a footer giving the visit count and the
 * summed stay time. GenerateExcel and GeneratePDF both call GetData, hand the pages to the Excel
 * or PDF builder and return the generated file's URL path. GetFilter describes the filterable
 * fields, and its field names are the same keys that getEspecifications reads back from _filtro.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dapper;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Serviço com regras para Relatório Histórico de Visitas por Veículo
    /// </summary>
    public class VisitasVeiculoService : Services
    {
        /// <summary>
        /// Only the two-argument constructor sets this, and GetData queries it, so the other
        /// constructors leave the service unable to produce data.
        /// </summary>
        private IRepository<Visitas> repositorio = null;

        /// <summary>
        /// Holds the user's filter values; GetFilter, getEspecifications and GenerateExcel all read
        /// it, so the parameterless constructor leaves it null.
        /// </summary>
        private IFiltro _filtro;

        public VisitasVeiculoService()
        {
        }

        public VisitasVeiculoService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public VisitasVeiculoService(IRepository<Visitas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        /// <inheritdoc />
        /// <summary>
        /// Retorna os dados.
        /// </summary>
        /// <param name="export">Informa se deve retornar para a exportação.</param>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> paginas = new List<IBaseViewModel>();

            // The query is run once and materialised, and both the vehicle list and the
            // per-vehicle rows below are then taken from this in-memory list.
            List<Visitas> dados = repositorio.Find(getEspecifications()).ToList();

            // Reading .Value requires every returned visit to carry a vehicle code; a null code
            // would throw InvalidOperationException here.
            List<int> ListaVeiculos = dados.Select(x => x.codigoveiculo.Value).Distinct().ToList();

            foreach (int veic in ListaVeiculos)
            {
                // The vehicle's details are read from the first visit that has this code, since
                // every visit of the same vehicle is expected to point at the same vehicle record.
                Visitas Veic_nome = dados.First(x => x.codigoveiculo.Equals(veic));

                Veiculos vei = Veic_nome.Veiculos;

                // When that visit has no loaded vehicle, the whole vehicle is skipped, and its
                // visits appear on no page and in no total.
                if (vei == null)
                {
                    continue;
                }

                // This text is used both as the grid name and as the page title, and GeneratePDF
                // later prints it as the heading of each page.
                string HeaderName = "Veículo: " + vei.codigo + " - " + vei.descricao + " Placa: " + vei.placa + " Identificador: " + vei.identificador;
                
                Grid.Grid gridCustom = new Grid.Grid() { CssClass = "tablePersonalBorda", width = "100%" };
                gridCustom.gridName = HeaderName;

                var header1 = new GridRow(new List<ICell>()
                {
                    new GridTh()
                    {
                        // The four column widths add up to 100% (67 + 11 + 11 + 11), which matches
                        // the grid's width of "100%".
                        InnerHtml = "Parada",Align = "center",width = "67%",
                        CssClass = "trPersonalBorda"
                    },
                    new GridTh()
                    {
                        InnerHtml = "Entrada",
                        Align = "center",
                        width = "11%",
                        CssClass = "trPersonalBorda"
                    },
                    new GridTh()
                    {
                        InnerHtml = "Saída",
                        Align = "center",
                        width = "11%",
                        CssClass = "trPersonalBorda"
                    },
                    new GridTh()
                    {
                        InnerHtml = "Permanência",
                        Align = "center",
                        width = "11%",
                        CssClass = "trPersonalBorda"
                    }
                });
                gridCustom.addHeader(header1);

                // The visit counter, the total stay and the row shading are declared inside the
                // vehicle loop, so they start over for each vehicle's page.
                int contador = 0;

                TimeSpan PermanenciaT = TimeSpan.Zero;

                string BgColor = "";

                foreach (var visitClie in dados.Where(x=>x.codigoveiculo.Equals(veic)))
                {
                    // Only tipo "C" is labelled as a client; every other value is shown as a
                    // reference.
                    string TipoCliRef = visitClie.tipo.Equals("C") ? "Cliente" : "Referência";
                    string DescriCliRef = visitClie.descricao;
                    string Endereco = $"{visitClie.endereco}, {visitClie.numero} {visitClie.cidade} - {visitClie.uf}";

                    // Both dates are nullable, so if either one is missing the difference is null
                    // and the stay counts as zero, both on this row and in the vehicle total.
                    TimeSpan PermanenciaC = (visitClie.data_saida - visitClie.data_entrada) ?? TimeSpan.Zero;

                    List<ICell> CellCliRef = new List<ICell>();

                    CellCliRef.Add(new GridTd() { InnerHtml = TipoCliRef + ": " + DescriCliRef + " - " + Endereco });
                    // A missing date prints as an empty cell, because ToString on an empty
                    // nullable value returns an empty string.
                    CellCliRef.Add(new GridTd() { InnerHtml = visitClie.data_entrada.ToString() });
                    CellCliRef.Add(new GridTd() { InnerHtml = visitClie.data_saida.ToString() });
                    // TimeSpan.ToString writes days as "d.hh:mm:ss", and replacing the dot turns 1
                    // day 2.5 hours, "1.02:30:00", into "1 dia(s) 02:30:00"; a stay under a day,
                    // such as "02:30:00", stays as it is.
                    CellCliRef.Add(new GridTd() { InnerHtml = $"{PermanenciaC.ToString().Replace(".", " dia(s) ")}" });

                    // The first row gets only "trPersonalBorda1 ", and each later row toggles the
                    // extra class, so three visits are styled "", "trPersonalCinza", "" in turn.
                    var row1 = new GridRow(CellCliRef) { CssClass = "trPersonalBorda1 " + BgColor };

                    gridCustom.addRow(row1);

                    contador++;
                    PermanenciaT += PermanenciaC;
                    // Flipping the class after each row gives the alternating grey stripe that the
                    // PDF stylesheet defines as .trPersonalCinza.
                    BgColor = String.IsNullOrEmpty(BgColor) ? "trPersonalCinza" : String.Empty;


                }

                var row = new GridRow(new List<ICell>()
                {
                    new GridTh()
                    {
                        // ColSpan 4 stretches the summary across all four header columns; for
                        // example, two visits of 1h and 30min give "Número de Visitas: 2 - Tempo
                        // de Permanência: 01:30:00".
                        InnerHtml =
                            $"Número de Visitas: {contador} - Tempo de Permanência: {PermanenciaT.ToString().Replace(".", " dia(s) ")}",
                        ColSpan = 4,
                        Align = "left"
                    },
                })
                {
                    CssClass = "rowTotal"
                };

                IRow footer = row;
                gridCustom.addFooter(footer);

                // Each vehicle becomes its own page, so the number of pages equals the number of
                // vehicles that have a loaded vehicle record.
                IBaseViewModel pagina = new BaseViewModel(gridCustom);
                pagina.Title = HeaderName;

                paginas.Add(pagina);
            }

            // The pages are wrapped in a multi-page view model, and the title is set both as a
            // "Titulo" entry in dados and as the Title property.
            IViewModel viewModel = new PagesBaseViewModel(paginas);
            viewModel.dados.Add("Titulo", "Relatório de Visitas");
            viewModel.Title = "Relatório de Visitas";
            return viewModel;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gera o relatório em excel.
        /// </summary>
        public string GenerateExcel()
        {
            // The cast requires the object returned by GetData to also implement IBaseViewModel;
            // otherwise it throws InvalidCastException.
            IBaseViewModel dadosGrid = (IBaseViewModel)GetData(true);
            // The Excel builder receives the filter and the filter description from GetFilter as
            // well as the pages.
            Excel re = new Excel(dadosGrid, "Visitas por Veículo", "", true, _filtro, GetFilter());
            re.GenerateExcel();
            return re.GetUrlPath();
        }
        public string GeneratePDF()
        {
            string pageHeader = string.Empty;

            IBaseViewModel dadosGrid = (IBaseViewModel)GetData(true);

            List<IHtmlString> pHtml = new List<IHtmlString>();
            foreach (IBaseViewModel page in dadosGrid.getPages())
            {
                // Only the title is HTML-encoded; the grid HTML is appended as it is, so each page
                // becomes an h1 heading followed by its table.
                IHtmlString h = new HtmlString("<h1>"+ HttpUtility.HtmlEncode(page.Title) + "</h1>" + page.getGridHtml());
                pHtml.Add(h);
            }

            PDF a = new PDF(pHtml);
            a.setFileName("Visitas por Veículo"); // Add the file name
            a.setHeader("Visitas por Veículo");
            a.setOrientation("landscape"); // Changes the PDF orientation
            // These classes match the ones GetData puts on the grid: tablePersonalBorda,
            // trPersonalCinza and rowTotal, along with the header rows.
            a.AddCss(@"td {
                            font-size: 10px;
                        }

                        .GridTable{
                            font-family:arial;
                            border-bottom: 1px solid black;
                        }
                        
                        .borderRightStrong {
                            border-right: 3px solid black !important;
                        }

                        thead tr {
                            border: 1px solid black;
                            background-color: #464949;
                            color: #ffffff;
                            font-size: 13px;
                            font-weight: bold;
                        }

                        .TdTitle2{
                            font-size: 17px;
                            border-bottom: 1px solid black;
                            height:40px;
                            text-align:center;
                            font-weight: bold;
                        }

                        .trPersonalCinza {
                            background-color: #D8D8D8;
                        }

                        .tablePersonalBorda {
                            border-collapse: collapse;
                        }
                        
                        .rowTotal{
                            border-top: 1px solid black;
                            font-weight: bold;
                            font-size: 13px;
                        }

                        h1 {
                            margin-bottom: 10px;
                        }

                        .tablePersonalBorda tr {
                            height:20px;
                        }");
            a.GeneratePdf();
            return a.GetUrlPath();
        }

        /// <summary>
        /// Returns, as JSON, the list of fields the user can filter on, and two of them carry SQL
        /// that fills their select lists, narrowed by the selected companies.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtroJson = new FiltroJson();
            string emp = string.Empty;

            // The "empresas" value is a JSON array. Only entries that parse as integers are kept,
            // so ["3","x","7"] yields " and CODIGOEMPRESA in (3,7)", and a list with no numeric
            // entries adds no clause.
            if (_filtro.CampoContemValor("empresas"))
            {
                List<string> codigosempresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                int codigoEmpresa;
                codigosempresas = codigosempresas.Where(c => int.TryParse(c, out codigoEmpresa)).ToList();
                if (codigosempresas.Count > 0)
                    emp = " and CODIGOEMPRESA in (" + string.Join(",", codigosempresas) + ")";
            }

            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data_entrada",
                NOMEAMIGAVEL = "Data de entrada",
                TIPO = "data"
            });


            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data_saida",
                NOMEAMIGAVEL = "Data de saída",
                TIPO = "data"
            });

            // "WHERE 1" is always true, so the company clause can be appended with a leading "
            // and", or left out without breaking the SQL.
            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "clientereferencia",
                NOMEAMIGAVEL = "Cliente/Referência",
                TIPO = "texto",
                FILTRAR = "SELECT " +
                           " CODIGO " + //Valor a ser usado como value do campo select.
                           ", DESCRICAO" + //Descrição a ser usado como texto do campo select.
                           " FROM " +
                           " referencias" +
                           " WHERE 1 " +
                           emp +
                           " ORDER BY DESCRICAO",
                OPERADORES = "selecionar"
            });

            // The options are limited to vehicles whose APAGADO is 'F'; each option's value is the
            // vehicle code and its text is the identifier and description. "selecionar" is also
            // the only operator that getEspecifications handles for this field.
            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "veiculo",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "numero",
                FILTRAR = @"SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) AS IDENTIFICADOR FROM veiculos WHERE APAGADO = 'F' " +
                           emp +
                           " ORDER BY DESCRICAO",
                OPERADORES = "selecionar"
            });


            return filtroJson.GetJson();
        }

        /// <summary>
        /// Starts from the vehicle-not-null rule and ANDs one condition per filled field; an
        /// operator it does not recognise adds no condition for that field.
        /// </summary>
        private IEspecificacao<Visitas> getEspecifications()
        {
            IEspecificacao<Visitas> espec = EspecificacaoVisitas.VeiculoNotNull();

            //ENTRADA
            if (_filtro.CampoContemValor("data_entrada"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data_entrada");
                string valor = _filtro.PegarValorCampo("data_entrada");
                // Convert.ToDateTime parses using the current culture, and a value it cannot parse
                // throws FormatException.
                if (tipoFiltro.Equals("igual"))
                    espec = espec.And(EspecificacaoVisitas.EntradaIgual(Convert.ToDateTime(valor)));
                else if (tipoFiltro.Equals("entre"))
                {
                    // "entre" is the only operator that reads a second value, which gives the
                    // other end of the range.
                    string valor2 = _filtro.PegarValor2Campo("data_entrada");
                    espec = espec.And(EspecificacaoVisitas.EntradaEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                    espec = espec.And(EspecificacaoVisitas.EntradaHoje());
                else if (tipoFiltro.Equals("ontem"))
                    espec = espec.And(EspecificacaoVisitas.EntradaOntem());
                else if (tipoFiltro.Equals("semana"))
                    espec = espec.And(EspecificacaoVisitas.EntradaSemana());
                else if (tipoFiltro.Equals("mes"))
                    espec = espec.And(EspecificacaoVisitas.EntradaMes());
                else if (tipoFiltro.Equals("ano"))
                    espec = espec.And(EspecificacaoVisitas.EntradaAno());
                else if (tipoFiltro.Equals("ultimos"))
                    espec = espec.And(EspecificacaoVisitas.DataUltimos(Convert.ToInt32(valor)));
            }

            // SAÍDA
            if (_filtro.CampoContemValor("data_saida"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data_saida");
                string valor = _filtro.PegarValorCampo("data_saida");
                if (tipoFiltro.Equals("igual"))
                    espec = espec.And(EspecificacaoVisitas.SaidaIgual(Convert.ToDateTime(valor)));
                else if (tipoFiltro.Equals("entre"))
                {
                    string valor2 = _filtro.PegarValor2Campo("data_saida");
                    espec = espec.And(EspecificacaoVisitas.SaidaEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                    espec = espec.And(EspecificacaoVisitas.SaidaHoje());
                else if (tipoFiltro.Equals("ontem"))
                    espec = espec.And(EspecificacaoVisitas.SaidaOntem());
                else if (tipoFiltro.Equals("semana"))
                    espec = espec.And(EspecificacaoVisitas.SaidaSemana());
                else if (tipoFiltro.Equals("mes"))
                    espec = espec.And(EspecificacaoVisitas.SaidaMes());
                else if (tipoFiltro.Equals("ano"))
                    espec = espec.And(EspecificacaoVisitas.SaidaAno());
                else if (tipoFiltro.Equals("ultimos"))
                    espec = espec.And(EspecificacaoVisitas.DataUltimosSaida(Convert.ToInt32(valor)));
            }

            //CLIENTE/REFERÊNCIA
            if (_filtro.CampoContemValor("clientereferencia"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("clientereferencia");
                string valor = _filtro.PegarValorCampo("clientereferencia");
                if (tipoFiltro.Equals("igual"))
                    espec = espec.And(EspecificacaoVisitas.ReferenciaIgual(valor));
                else if (tipoFiltro.Equals("diferente"))
                    espec = espec.And(EspecificacaoVisitas.ReferenciaDiferente(valor));
                else if (tipoFiltro.Equals("contem"))
                    espec = espec.And(EspecificacaoVisitas.ReferenciaContem(valor));
                else if (tipoFiltro.Equals("lista"))
                {
                    // The comma split does not trim, so "4, 9" yields "4" and " 9".
                    List<string> itensBuscar = valor.Split(',').ToList();
                    espec = espec.And(EspecificacaoVisitas.ReferenciaLista(itensBuscar));
                }
                else if (tipoFiltro.Equals("selecionar"))
                {
                    // "selecionar" receives the CODIGO values from the select list that GetFilter
                    // defines, whereas "lista" receives the values the user typed.
                    List<string> itensBuscar = valor.Split(',').ToList();
                    espec = espec.And(EspecificacaoVisitas.ReferenciaListaCod(itensBuscar));
                }
            }

            //VEICULOS
            if (_filtro.CampoContemValor("veiculo"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("veiculo");
                string valor = _filtro.PegarValorCampo("veiculo");
                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> itensBuscar = valor.Split(',').ToList();
                    espec = espec.And(EspecificacaoVisitas.VeiculosLista(itensBuscar));
                }
            }
            //EMPRESA
            if (_filtro.CampoContemValor("empresas"))
            {
                string valor = _filtro.PegarValorCampo("empresas");
                // Here the company list is read as integers, while GetFilter reads the same value
                // as strings.
                List<int> selected_empresas = JsonConvert.DeserializeObject<List<int>>(valor);
                espec = espec.And(EspecificacaoVisitas.EmpresaLista(selected_empresas));
            }

            return espec;
        }

        public void setTotalWidth(int width)
        {
           
        }

        /// <summary>
        /// This report has no detail view; any call throws NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        public void setGraphID(string id)
        {
            // This report has no chart, so setting a graph id throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
