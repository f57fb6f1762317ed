/*
 * Builds a visit report from filtered visit records. Visits are grouped by client or reference
 * code, and each group becomes one HTML grid that shows two visits per row, with a footer holding
 * the visit count and the summed stay time. GetData produces these grids and is reused by the
 * Excel and PDF exports. GetFilter describes the filter fields a user can set, including SQL
 * option queries narrowed by the selected company codes. getEspecifications and GetFilter both
 * read _filtro, and GetData also needs repositorio, so only the two-argument constructor prepares
 * every method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Servicos;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class VisitaService : Interfaces.Services
    {
        /// <summary>
        /// Queried once per GetData call; it is left null unless the two-argument constructor is
        /// used.
        /// </summary>
        IRepository<Contexto.Models.Visitas> repositorio;
        /// <summary>
        /// Holds the request's filter values. getEspecifications turns them into query conditions,
        /// and GetFilter reads the "empresas" field from them.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Leaves both fields null, so GetData, GetFilter and the exports throw
        /// NullReferenceException on an instance built this way.
        /// </summary>
        public VisitaService()
        {
        }

        public VisitaService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public VisitaService(IRepository<Contexto.Models.Visitas> repo, IFiltro filtro)
        {
            this.repositorio = repo;
            this._filtro = filtro;
        }

        /// <summary>
        /// Returns a PagesBaseViewModel with one page per client/reference code found among the
        /// matching visits. A filter that matches nothing yields an empty page list.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var lstGrids = new List<IBaseViewModel>();
            // Materializing the list lets the grouping below run in memory over a single query
            // result.
            var lstVisitas = repositorio.Find(getEspecifications()).ToList();
            // Distinct keeps the codes in the order they first appear in the query result, and
            // that order sets the page order.
            var lstReferencias = lstVisitas.Select(x => x.codigocliref).Distinct().ToList();
            
            foreach(var refe in lstReferencias)
            {
                // The header text comes from the first visit found for this code.
                var referencia = lstVisitas.First(x => x.codigocliref.Equals(refe));
                // A tipo of "C" reads as a client, and any other value reads as a reference.
                var textoTipo = referencia.tipo.Equals("C") ? "Cliente" : "Referência";
                var textoDescricao = referencia.descricao;
                // For example, endereco "Rua A", numero 10, cidade "Campinas" and uf "SP" give
                // "Rua A, 10 Campinas - SP".
                var textoEndereco = referencia.endereco + ", " + referencia.numero.ToString() + " " + referencia.cidade + " - " + referencia.uf;
                var textoTitulo = textoTipo + ": " + textoDescricao + " - " + textoEndereco;
                
                var grid = new Grid.Grid() { CssClass = "tablePersonalBorda", width="100%" };                
                grid.gridName = textoTitulo;
                // Counts how many visits the current row holds (0 to 2). Each visit fills four
                // cells, so a full row has eight cells and matches the eight header columns.
                int colSpanWidth = 0;
                IRow row = new GridRow() { CssClass = "trPersonalBorda1" };
                // Rows alternate background colour. The first row carries no gray class, the next
                // gets trPersonalCinza, then plain again, and so on, because the value toggles
                // after each new row is created.
                string rowColorFirst = "trPersonalCinza";
                int contVisits = 0;
                TimeSpan totalTime = TimeSpan.Zero;

                foreach (var visita in lstVisitas.Where(x => x.codigocliref.Equals(refe)).OrderBy(x => x.data_entrada))
                {
                    // Once a row holds two visits it is added to the grid, and the next visit
                    // starts a fresh row.
                    if(colSpanWidth.Equals(2))
                    {
                        grid.addRow(row);
                        row = new GridRow() { CssClass = "trPersonalBorda1 " + rowColorFirst };
                        colSpanWidth = 0;
                        rowColorFirst = string.IsNullOrEmpty(rowColorFirst) ? "trPersonalCinza" : string.Empty;
                    }

                    row.AddCell(new GridTd() { InnerHtml = visita.data_entrada.ToString(), Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = visita.data_saida.ToString(), Align = "center" });

                    // If the subtraction yields null because a date is missing, the stay counts as
                    // zero. It then adds nothing to totalTime but still counts as a visit.
                    var difTime = (visita.data_saida - visita.data_entrada) ?? TimeSpan.Zero;

                    // TimeSpan.ToString writes days as "d.hh:mm:ss", so 1 day 2.5 hours,
                    // "1.02:30:00", is shown as "1 dia(s) 02:30:00".
                    row.AddCell(new GridTd() { InnerHtml = difTime.ToString().Replace(".", " dia(s) "), Align = "center" });
                    // The left-hand visit of a row (colSpanWidth 0) gets a heavy right border on
                    // its vehicle cell, which draws the divider between the two halves of the row.
                    row.AddCell(new GridTd() { InnerHtml = visita.Veiculos.identificador + " - " + visita.Veiculos.placa, CssClass = colSpanWidth.Equals(1) ? "" : "borderRightStrong", Align = "center" });

                    totalTime += difTime;
                    colSpanWidth++;
                    contVisits++;
                }

                // A last row holding a single visit has four cells, so it is padded with four
                // empty cells to keep the table rectangular.
                while (row.getCells().Count < 8)
                {
                    row.AddCell(new GridTd() { CssClass = row.getCells().Count == 3 ? "borderRightStrong" : "" });
                }

                grid.addRow(row);

                // The footer totals cover every visit in this group, including ones whose stay was
                // treated as zero.
                IRow totalRow = new GridRow(new List<ICell>() { new GridTh() { InnerHtml = "Número de Visitas: " + contVisits.ToString(), ColSpan = 2, Align = "left" },
                                                                new GridTh() { InnerHtml = "Tempo de Permanência: " + totalTime.ToString().Replace(".", " dia(s) "), ColSpan = 7, Align = "left" } }) { CssClass = "rowTotal" };
                grid.addFooter(totalRow);

                // The four headings appear twice because each row shows two visits side by side.
                // The eight columns of 11% each add up to 88% of the table width.
                IRow headerRow = new GridRow(new List<ICell>() { new GridTh() { InnerHtml = "Chegada", Align = "center", width = "11%", CssClass = "trPersonalBorda" },
                                                                 new GridTh() { InnerHtml = "Saída", Align = "center", width = "11%", CssClass = "trPersonalBorda" },
                                                                 new GridTh() { InnerHtml = "Permanência", Align = "center", width = "11%", CssClass = "trPersonalBorda" },
                                                                 new GridTh() { InnerHtml = "Veículo", Align = "center", width = "11%", CssClass = "borderRightStrong" },
                                                                 new GridTh() { InnerHtml = "Chegada", Align = "center", width = "11%", CssClass = "trPersonalBorda" },
                                                                 new GridTh() { InnerHtml = "Saída", Align = "center", width = "11%", CssClass = "trPersonalBorda" },
                                                                 new GridTh() { InnerHtml = "Permanência", Align = "center", width = "11%" },
                                                                 new GridTh() { InnerHtml = "Veículo", Align = "center", width = "11%", CssClass = "trPersonalBorda" }
                });

                grid.addHeader(headerRow);

                // Each group's grid is wrapped in its own view model and titled like the grid. The
                // PDF export uses that title as the page heading.
                IBaseViewModel viewModel = new Dominio.ViewModel.BaseViewModel(grid);
                viewModel.Title = textoTitulo;
                lstGrids.Add(viewModel);
            }

            // The "Titulo" entry in dados and the Title property both carry the report name.
            var retorno = new PagesBaseViewModel(lstGrids);
            retorno.dados.Add("Titulo", "Relatório de Visitas");
            retorno.Title = "Relatório de Visitas";

            return retorno;
        }

        /// <summary>
        /// Builds the report with export set to true and hands it to the Excel component. The
        /// filter values and the filter description from GetFilter go along with it. Returns the
        /// path the generated file is served from.
        /// </summary>
        public string GenerateExcel()
        {
            var excel = new Components.Excel((IBaseViewModel)GetData(true), "Visitas", "", true, _filtro, GetFilter());
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        /// <summary>
        /// Renders each page as an h1 heading followed by its grid HTML. All pages go into a single
        /// landscape PDF, and the method returns its path.
        /// </summary>
        public string GeneratePDF()
        {
            var viewModel = (IBaseViewModel)GetData(true);
            var lstSource = new List<IHtmlString>();
            
            foreach (var item in viewModel.getPages())
            {
                var newSource = new System.Web.HtmlString("<h1>" + item.Title + "</h1>" + item.getGridHtml());
                lstSource.Add(newSource);
            }            

            var pdf = new PDF(lstSource);
            pdf.setFileName("Visitas");
            pdf.setHeader("Visitas");
            pdf.setOrientation("landscape");
            // These rules style the CSS classes that GetData assigns (borderRightStrong,
            // trPersonalCinza, tablePersonalBorda, rowTotal), so the PDF keeps the on-screen
            // divider, row striping and footer emphasis.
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
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }
        
        /// <summary>
        /// Lists the four filterable fields. The CAMPO values must match the names
        /// getEspecifications looks up, or a filter set in the UI has no effect on the query.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson retorno = new FiltroJson();
            var whereEmpresa = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                // The "empresas" value is a JSON array of strings. Entries that are null or do not
                // parse as long after trimming are dropped, so ["1"," 2","x"] produces " and
                // CODIGOEMPRESA in (1,2)".
                var empresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                var codigosEmpresas = new List<long>();

                foreach (var empresa in empresas)
                {
                    long codigo;
                    if (empresa != null && long.TryParse(empresa.Trim(), out codigo))
                    {
                        codigosEmpresas.Add(codigo);
                    }
                }

                // If no code parses, the clause stays empty and both option queries list rows from
                // every company.
                if(codigosEmpresas.Count > 0)
                {
                    whereEmpresa = " and CODIGOEMPRESA in (" + string.Join(",", codigosEmpresas) + ")";
                }
            }            

            retorno.AddFiltro(new FiltroDisponivel() { CAMPO = "data_entrada", NOMEAMIGAVEL = "Data de entrada", TIPO = "data" });
            retorno.AddFiltro(new FiltroDisponivel() { CAMPO = "data_saida", NOMEAMIGAVEL = "Data de saída", TIPO = "data" });
            // "WHERE 1" is always true, so the optional " and ..." clause can be appended or left
            // out without changing the query shape.
            retorno.AddFiltro(new FiltroDisponivel() { CAMPO = "clientereferencia", NOMEAMIGAVEL = "Cliente/Referência", TIPO = "texto", FILTRAR = "SELECT " +
                                                       " CODIGO " +
                                                       ",  DESCRICAO" +
                                                       " FROM " +
                                                       " referencias" +
                                                       " WHERE 1 " + whereEmpresa + " ORDER BY DESCRICAO",
                                                       OPERADORES = "selecionar"
            });
            // Vehicle options exclude rows whose APAGADO is not 'F'. Each option pairs the
            // identifier with the plate and description.
            retorno.AddFiltro(new FiltroDisponivel() {
                CAMPO = "veiculo", 
                NOMEAMIGAVEL = "Veículo", 
                TIPO = "numero", 
                FILTRAR =   "SELECT " +
                            "CODIGO, " +
                            "CONCAT(IDENTIFICADOR, ' - ') AS IDENTIFICADOR, " +
                            "CONCAT(PLACA, ' | ', DESCRICAO) DESCRICAO " +
                            "FROM " +
                            "veiculos " +
                            "WHERE " +
                            "APAGADO = 'F' " + whereEmpresa + " ORDER BY DESCRICAO",
                OPERADORES = "selecionar" });

            return retorno.GetJson();
        }

        /// <summary>
        /// Starts from ReferenciaNotNull and ANDs on one condition per filled-in field. An operator
        /// string not listed for a field adds no condition, so that filter is silently ignored.
        /// </summary>
        private IEspecificacao<Contexto.Models.Visitas> getEspecifications()
        {
            var spec = EspecificacaoVisitas.ReferenciaNotNull();

            // Convert.ToDateTime throws FormatException on text it cannot parse, which aborts
            // GetData and both exports.
            if (_filtro.CampoContemValor("data_entrada"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data_entrada");
                var value = _filtro.PegarValorCampo("data_entrada");

                if (tipoFiltro.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoVisitas.EntradaIgual(Convert.ToDateTime(value)));
                }
                else if (tipoFiltro.Equals("entre"))
                {
                    // "entre" reads the range's second bound from the second value slot of the
                    // same field.
                    var value2 = _filtro.PegarValor2Campo("data_entrada");
                    spec = spec.And(EspecificacaoVisitas.EntradaEntre(Convert.ToDateTime(value), Convert.ToDateTime(value2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                {
                    spec = spec.And(EspecificacaoVisitas.EntradaHoje());
                }
                else if (tipoFiltro.Equals("ontem"))
                {
                    spec = spec.And(EspecificacaoVisitas.EntradaOntem());
                }
                else if (tipoFiltro.Equals("semana"))
                {
                    spec = spec.And(EspecificacaoVisitas.EntradaSemana());
                }
                else if (tipoFiltro.Equals("mes"))
                {
                    spec = spec.And(EspecificacaoVisitas.EntradaMes());
                }
                else if (tipoFiltro.Equals("ano"))
                {
                    spec = spec.And(EspecificacaoVisitas.EntradaAno());
                }
                else if (tipoFiltro.Equals("ultimos"))
                {
                    // For "ultimos" the value is a count parsed as Int32 rather than a date.
                    spec = spec.And(EspecificacaoVisitas.DataUltimos(Convert.ToInt32(value)));
                }
            }

            // Offers the same operator set as the entry date, applied to the exit date.
            if (_filtro.CampoContemValor("data_saida"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data_saida");
                var value = _filtro.PegarValorCampo("data_saida");

                if (tipoFiltro.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoVisitas.SaidaIgual(Convert.ToDateTime(value)));
                }
                else if (tipoFiltro.Equals("entre"))
                {
                    var value2 = _filtro.PegarValor2Campo("data_saida");
                    spec = spec.And(EspecificacaoVisitas.SaidaEntre(Convert.ToDateTime(value), Convert.ToDateTime(value2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                {
                    spec = spec.And(EspecificacaoVisitas.SaidaHoje());
                }
                else if (tipoFiltro.Equals("ontem"))
                {
                    spec = spec.And(EspecificacaoVisitas.SaidaOntem());
                }
                else if (tipoFiltro.Equals("semana"))
                {
                    spec = spec.And(EspecificacaoVisitas.SaidaSemana());
                }
                else if (tipoFiltro.Equals("mes"))
                {
                    spec = spec.And(EspecificacaoVisitas.SaidaMes());
                }
                else if (tipoFiltro.Equals("ano"))
                {
                    spec = spec.And(EspecificacaoVisitas.SaidaAno());
                }
                else if (tipoFiltro.Equals("ultimos"))
                {
                    spec = spec.And(EspecificacaoVisitas.DataUltimosSaida(Convert.ToInt32(value)));
                }
            }
            
            
            // Both "lista" and "selecionar" split a comma-separated value. "selecionar" is the
            // operator GetFilter declares for this field, and its option query returns CODIGO, so
            // those values go to the code-based condition.
            if (_filtro.CampoContemValor("clientereferencia"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("clientereferencia");
                var value = _filtro.PegarValorCampo("clientereferencia");

                if (tipoFiltro.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoVisitas.ReferenciaIgual(value));
                }
                else if (tipoFiltro.Equals("diferente"))
                {
                    spec = spec.And(EspecificacaoVisitas.ReferenciaDiferente(value));
                }
                else if (tipoFiltro.Equals("contem"))
                {
                    spec = spec.And(EspecificacaoVisitas.ReferenciaContem(value));
                }
                else if (tipoFiltro.Equals("lista"))
                {
                    // Split does not trim, so "a, b" yields "a" and " b".
                    var lista = value.Split(',').ToList();
                    spec = spec.And(EspecificacaoVisitas.ReferenciaLista(lista));
                }
                else if (tipoFiltro.Equals("selecionar"))
                {
                    var lista = value.Split(',').ToList();
                    spec = spec.And(EspecificacaoVisitas.ReferenciaListaCod(lista));
                }                
            }

            // Only "selecionar" is handled here, matching the single operator GetFilter offers for
            // vehicles.
            if (_filtro.CampoContemValor("veiculo"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("veiculo");
                var value = _filtro.PegarValorCampo("veiculo");

                if (tipoFiltro.Equals("selecionar"))
                {
                    var lista = value.Split(',').ToList();
                    spec = spec.And(EspecificacaoVisitas.VeiculosLista(lista));
                }
            }

            return spec;
        }

        /// <summary>
        /// Required by the Services contract, but this report ignores the width.
        /// </summary>
        public void setTotalWidth(int width)
        {
        }

        /// <summary>
        /// This report offers no detail data, so the call fails with NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No graph belongs to this report, so setting an ID fails with NotSupportedException.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }
    }
}
