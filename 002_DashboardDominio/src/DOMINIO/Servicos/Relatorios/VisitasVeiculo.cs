/*
 * Builds a visits-by-vehicle report. It reads Visitas records through a repository, using a
 * specification assembled from the user's filter fields, and groups them by vehicle code. Each
 * vehicle gets its own grid, with one row per stop, alternating row shading and a footer totalling
 * visits and time spent. GetData produces the paged view model, and GenerateExcel and GeneratePDF
 * both call it before handing the pages to export helpers. GetFilter publishes the filterable
 * fields and their lookup queries, and getEspecifications reads those same field names back, so
 * the two lists must stay in step.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dashboard.Contexto;
using System.Data;
using MySql.Data.MySqlClient;
using Grid;
using Dashboard.Dominio.Specifications.Relatorios;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service for visits grouped by vehicle. GetData only works on an instance built with
    /// the two-argument constructor, because it is the only one that sets the repository.
    /// </summary>
    public class VisitasVeiculo : Services
    {
        /// <summary>
        /// Source of the Visitas records. Only the two-argument constructor assigns it, so it stays
        /// null otherwise.
        /// </summary>
        private IRepository<Visitas> repositorio;
        /// <summary>
        /// Filter state supplied by the caller. GetFilter, getEspecifications and GenerateExcel all
        /// read it, so it must be set before they run.
        /// </summary>
        private IFiltro _filtro;

        public VisitasVeiculo()
        {

        }
        /// <summary>
        /// Sets only the filter, which is enough for GetFilter. GetData would dereference the null
        /// repository if called on this instance.
        /// </summary>
        public VisitasVeiculo(IFiltro filtro)
        {
            _filtro = filtro;
        }
        public VisitasVeiculo(IRepository<Visitas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        /// <summary>
        /// Fetches the filtered visits once, then makes one pass per distinct vehicle code. Each
        /// pass yields one page holding a grid titled with that vehicle's data. The pages are
        /// wrapped in a PagesBaseViewModel titled "Relatório de Visitas".
        /// </summary>
        public IViewModel GetData(bool export = false)
        {

            List<IBaseViewModel> response = new List<IBaseViewModel>();

            // ToList materialises the query once, so the repeated First and Where scans below run
            // in memory rather than querying again per vehicle.
            var dados = repositorio.Find(getEspecifications()).ToList();
            // Reading .Value assumes every fetched record has a vehicle code and throws for a null
            // one. Distinct collapses the codes so each vehicle gets exactly one page.
            var veiculos = dados.Select(x => { return x.codigoveiculo.Value;  }).Distinct().ToList();

            foreach(var veic in veiculos)
            {

                // The vehicle entity is read from the first visit carrying this code. All visits
                // with the same code are grouped under that one entity.
                var veiculo = dados.First(x => x.codigoveiculo.Equals(veic)).Veiculos;


                // When the vehicle navigation is null, no page is produced and that vehicle's
                // visits do not appear anywhere in the report.
                if (veiculo != null)
                {

                    string title = "Veículo: " + veiculo.codigo + " - " + veiculo.descricao + " " +
                                   "Placa: " + veiculo.placa + " " +
                                   "Identificador: " + veiculo.identificador;

                    IGrid grid = new Grid.Grid()
                    {
                        CssClass = "tablePersonalBorda",
                        width = "100%"
                    };

                    grid.gridName = title;

                    // Four header columns whose widths add up to 100% (67 + 11 + 11 + 11). The
                    // data rows below must keep the same four-cell order.
                    var header = new GridRow(new List<ICell>
                {
                    new GridTh
                    {
                        InnerHtml = "Parada",
                        Align = "center",
                        width = "67%",
                        CssClass = "trPersonalBorda"
                    },

                    new GridTh
                    {
                        InnerHtml = "Entrada",
                        Align = "center",
                        width = "11%",
                        CssClass = "trPersonalBorda"
                    },

                    new GridTh
                    {
                        InnerHtml = "Saída",
                        Align = "center",
                        width = "11%",
                        CssClass = "trPersonalBorda"
                    },

                    new GridTh
                    {
                        InnerHtml = "Permanência",
                        Align = "center",
                        width = "11%",
                        CssClass = "trPersonalBorda"
                    }
                });

                    grid.addHeader(header);

                    // Per-vehicle accumulators, reset for every vehicle. They feed the footer's
                    // visit count and total time, and the shading toggle.
                    int cont = 0;
                    TimeSpan permanencia = TimeSpan.Zero;
                    string cor = "";

                    // Rows follow the order in which the repository returned the visits; no
                    // sorting is applied here.
                    foreach (var item in dados.Where(x => x.codigoveiculo.Equals(veic)))
                    {

                        // A tipo of "C" is shown as "Cliente", and any other value is shown as
                        // "Referência".
                        string tipo = (item.tipo.Equals("C")) ? "Cliente" : "Referência";
                        string clienteRef = item.descricao;
                        // Address is rendered as "street, number city - UF", for example "Rua A,
                        // 100 Cidade - SP".
                        string endereco = item.endereco + ", " + item.numero.ToString() + " " + item.cidade + " - " + item.uf;

                        // Lifted subtraction of the nullable dates: if either date is missing, the
                        // result is null and becomes zero. Example: entry 08:00 and exit 10:30
                        // give 02:30:00, while a visit with no exit contributes 00:00:00.
                        TimeSpan diferenca = (item.data_saida - item.data_entrada) ?? TimeSpan.Zero;

                        // The time cell turns TimeSpan's day separator into words. For example,
                        // 1.02:30:00 is shown as "1 dia(s) 02:30:00", and spans under a day print
                        // unchanged as hh:mm:ss.
                        var row = new GridRow(new List<ICell>
                    {
                        new GridTd
                        {
                            InnerHtml = tipo + ": " + clienteRef + " - " + endereco
                        },

                        new GridTd
                        {
                            InnerHtml = item.data_entrada.ToString()
                        },

                        new GridTd
                        {
                            InnerHtml = item.data_saida.ToString()
                        },

                        new GridTd
                        {
                            InnerHtml = diferenca.ToString().Replace(".", " dia(s) ")
                        }
                    })
                        {
                            // "cor" is either empty or "trPersonalCinza", so every other row gets
                            // the grey class that the PDF stylesheet defines.
                            CssClass = "trPersonalBorda1 " + cor
                        };

                        grid.addRow(row);
                        cont++;
                        // Sums the visit durations; visits with a missing date add zero.
                        permanencia += diferenca;

                        // Toggles shading after each row: the first row is plain, the second grey,
                        // the third plain, and so on.
                        cor = string.IsNullOrEmpty(cor) ? "trPersonalCinza" : string.Empty;
                    }

                    var footer = new GridRow(new List<ICell>
                {
                    new GridTh
                    {
                        // A single cell spanning all four columns. Example: three visits of 10
                        // hours each give "Número de Visitas: 3 - Tempo de Permanência: 1 dia(s)
                        // 06:00:00".
                        InnerHtml = "Número de Visitas: " + cont.ToString() + " - Tempo de Permanência: " + permanencia.ToString().Replace(".", " dia(s) "),
                        ColSpan = 4,
                        Align = "left"
                    }
                })
                    {
                        CssClass = "rowTotal"
                    };

                    grid.addFooter(footer);

                    // Wraps this vehicle's grid as one page. Its Title reuses the grid title.
                    IBaseViewModel viewModel = new BaseViewModel(grid);

                    viewModel.Title = title;
                    response.Add(viewModel);
                }
            }

            // With no matching visits, the list is empty and the result still carries the report
            // title, but no pages.
            PagesBaseViewModel baseViewModels = new PagesBaseViewModel(response);
           
            // The title is stored both in the dados dictionary under "Titulo" and in the Title
            // property.
            baseViewModels.dados.Add("Titulo", "Relatório de Visitas");
            baseViewModels.Title = "Relatório de Visitas";

            return baseViewModels;
        }

        public string GenerateExcel()
        {
            // Casts GetData's result to IBaseViewModel, which assumes PagesBaseViewModel
            // implements it. The export also receives the filter and GetFilter's field
            // descriptions.
            Excel excel = new Excel((IBaseViewModel)GetData(true), "Visitas por Veículo", "", true, _filtro, GetFilter());
           
            // The file has to be generated before GetUrlPath is asked for its location.
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            // Same data as the screen report. Each vehicle page becomes one HTML block in the PDF.
            var data = (IBaseViewModel)GetData(true);
            List<IHtmlString> htmlStrings = new List<IHtmlString>();

            foreach (var item in data.getPages())
            {
                // Each section starts with the vehicle title as an h1 heading, followed by that
                // page's grid HTML.
                IHtmlString htmlString = new HtmlString("<h1>" + item.Title + "</h1>" + item.getGridHtml());
                htmlStrings.Add(htmlString);
            }

            // Landscape orientation gives room for the wide "Parada" column, which takes 67% of
            // the table width.
            PDF pdf = new PDF(htmlStrings);
            pdf.setFileName("Visitas por Veículo");
            pdf.setHeader("Visitas por Veículo");
            pdf.setOrientation("landscape");

            // The selectors match the classes set in GetData: tablePersonalBorda on the grid,
            // trPersonalCinza on alternating rows and rowTotal on the footer. They style the PDF
            // output only.
            pdf.AddCss(@"td {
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

           // The PDF must be generated before its URL is read on the next line.
           pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Describes the four filterable fields and returns them as JSON. The Cliente/Referência
        /// and vehicle lookups are restricted to the companies chosen in the "empresas" field.
        /// </summary>
        public JsonResult GetFilter()
        {
            FiltroJson jsonresult = new FiltroJson();

            string especificaoExtra = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                // "empresas" holds a JSON array of strings, which is deserialised into a list
                // here.
                var valores = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                // Keeps only entries that parse as long. Example: ["3", "x", "7"] keeps 3 and 7,
                // producing " and CODIGOEMPRESA in (3,7)".
                var codigos = valores.Where(v => { long numero; return long.TryParse(v, out numero); }).ToList();

                // If no entry parses, the extra clause stays empty and the lookups cover all
                // companies.
                if (codigos.Count > 0)
                {
                    especificaoExtra = " and CODIGOEMPRESA in (" +
                                       string.Join(",", codigos) + ")";
                }
            }

            // Date filter on entry time. Its operators are handled in the "data_entrada" branch of
            // getEspecifications.
            jsonresult.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data_entrada",
                NOMEAMIGAVEL = "Data de entrada",
                TIPO = "data"
            });

            // Date filter on exit time, matching the "data_saida" branch of getEspecifications.
            jsonresult.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data_saida",
                NOMEAMIGAVEL = "Data de saída",
                TIPO = "data"
            });

            // The lookup query lists CODIGO and DESCRICAO from referencias. "WHERE 1" lets the
            // company clause be appended starting with "and". The selected CODIGO values come back
            // through the "selecionar" operator.
            jsonresult.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "clientereferencia",
                NOMEAMIGAVEL = "Cliente/Referência",
                TIPO = "texto",
                FILTRAR = "SELECT " +
                          " CODIGO " +
                          ",  DESCRICAO " +
                          "FROM " +
                          " referencias " +
                          "WHERE " +
                          "1 " + especificaoExtra +
                          " ORDER BY DESCRICAO",
                OPERADORES = "selecionar"
            });

            // The vehicle lookup lists only rows with APAGADO = 'F' and labels each one
            // "IDENTIFICADOR - DESCRICAO". The selected codes feed VeiculosLista in
            // getEspecifications.
            jsonresult.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "veiculo",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "numero",
                FILTRAR = "SELECT CODIGO, " +
                          "CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) AS IDENTIFICADOR " +
                          "FROM veiculos " +
                          "WHERE APAGADO = 'F' " + especificaoExtra + 
                          " ORDER BY DESCRICAO",
                OPERADORES = "selecionar"
            });

            return jsonresult.GetJson();
        }

        /// <summary>
        /// Starts from VeiculoNotNull and ANDs on one extra specification for each filter field
        /// that holds a value. Operator names without a matching branch add no condition.
        /// </summary>
        private IEspecificacao<Visitas> getEspecifications()
        {
            var especificacao = EspecificacaoVisitas.VeiculoNotNull();

            if (_filtro.CampoContemValor("data_entrada"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data_entrada");
                string valorCampo = _filtro.PegarValorCampo("data_entrada");

                if (tipoFiltro.Equals("igual"))
                {
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException on text it cannot read.
                    especificacao = especificacao.And(EspecificacaoVisitas.EntradaIgual(Convert.ToDateTime(valorCampo)));
                }
                else if (tipoFiltro.Equals("entre"))
                {
                    // "entre" is the only date operator that also reads the second value, as the
                    // end of the range.
                    string valor2Campo = _filtro.PegarValor2Campo("data_entrada");

                    especificacao = especificacao.And(EspecificacaoVisitas.EntradaEntre(
                        Convert.ToDateTime(valorCampo),
                        Convert.ToDateTime(valor2Campo)));
                }
                else if (tipoFiltro.Equals("hoje"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.EntradaHoje());
                }
                else if (tipoFiltro.Equals("ontem"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.EntradaOntem());
                }
                else if (tipoFiltro.Equals("semana"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.EntradaSemana());
                }
                else if (tipoFiltro.Equals("mes"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.EntradaMes());
                }
                else if (tipoFiltro.Equals("ano"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.EntradaAno());
                }
                else if (tipoFiltro.Equals("ultimos"))
                {
                    // "ultimos" treats the field value as an integer count passed to DataUltimos,
                    // and throws if the value is not numeric.
                    especificacao = especificacao.And(EspecificacaoVisitas.DataUltimos(Convert.ToInt32(valorCampo)));
                }
            }

            // Mirrors the entry-date branch operator for operator, but builds the Saida
            // specifications instead.
            if (_filtro.CampoContemValor("data_saida"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data_saida");
                string valorCampo = _filtro.PegarValorCampo("data_saida");

                if (tipoFiltro.Equals("igual"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.SaidaIgual(Convert.ToDateTime(valorCampo)));
                }
                else if (tipoFiltro.Equals("entre"))
                {
                    string valor2Campo = _filtro.PegarValor2Campo("data_saida");

                    especificacao = especificacao.And(EspecificacaoVisitas.SaidaEntre(
                        Convert.ToDateTime(valorCampo),
                        Convert.ToDateTime(valor2Campo)));
                }
                else if (tipoFiltro.Equals("hoje"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.SaidaHoje());
                }
                else if (tipoFiltro.Equals("ontem"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.SaidaOntem());
                }
                else if (tipoFiltro.Equals("semana"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.SaidaSemana());
                }
                else if (tipoFiltro.Equals("mes"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.SaidaMes());
                }
                else if (tipoFiltro.Equals("ano"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.SaidaAno());
                }
                else if (tipoFiltro.Equals("ultimos"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.DataUltimosSaida(Convert.ToInt32(valorCampo)));
                }
            }

            // Cliente/Referência supports five operators. "lista" and "selecionar" both split a
            // comma-separated value, but pass it to different specifications.
            if (_filtro.CampoContemValor("clientereferencia"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("clientereferencia");
                string valorCampo = _filtro.PegarValorCampo("clientereferencia");

                if (tipoFiltro.Equals("igual"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.ReferenciaIgual(valorCampo));
                }
                else if (tipoFiltro.Equals("diferente"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.ReferenciaDiferente(valorCampo));
                }
                else if (tipoFiltro.Equals("contem"))
                {
                    especificacao = especificacao.And(EspecificacaoVisitas.ReferenciaContem(valorCampo));
                }
                else if (tipoFiltro.Equals("lista"))
                {
                    // Splitting does not trim, so "a, b" yields "a" and " b".
                    var lista = valorCampo.Split(',').ToList();

                    especificacao = especificacao.And(EspecificacaoVisitas.ReferenciaLista(lista));
                }
                else if (tipoFiltro.Equals("selecionar"))
                {
                    // "selecionar" carries the CODIGO values chosen from the lookup that GetFilter
                    // defines, and passes them to ReferenciaListaCod.
                    var lista = valorCampo.Split(',').ToList();

                    especificacao = especificacao.And(EspecificacaoVisitas.ReferenciaListaCod(lista));
                }
            }

            if (_filtro.CampoContemValor("veiculo"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("veiculo");
                string valorCampo = _filtro.PegarValorCampo("veiculo");

                // Only "selecionar" is handled for vehicles; any other operator leaves the vehicle
                // filter unapplied.
                if (tipoFiltro.Equals("selecionar"))
                {
                    var lista = valorCampo.Split(',').ToList();

                    especificacao = especificacao.And(EspecificacaoVisitas.VeiculosLista(lista));
                }
            }

            return especificacao;
        }

        public void setTotalWidth(int width)
        {

        }

        public IViewModel GetDataDetalhamento()
        {
            return null;
        }

        public void setGraphID(string id)
        {

        }
    }
}
