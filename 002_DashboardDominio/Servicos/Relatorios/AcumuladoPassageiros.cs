/*
 * Produces a report of passengers who boarded, totalled per vehicle per calendar day from
 * ApcEventos records. GetData takes either a query narrowed by the filter values, or every record
 * when no filter is set. It groups the events by day and by vehicle, sums each event's entry
 * counts and writes the rows into a Grid wrapped in a BaseViewModel. GenerateExcel and GeneratePDF
 * call GetData with export set to true and return the path of the generated file. GetFilter
 * describes the fields the screen can filter on, using the same field names that
 * getEspecifications reads.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class AcumuladoPassageiros : Interfaces.Services
    {

        private Interfaces.IRepository<Dashboard.Contexto.Models.ApcEventos> repositorio;
        private Interfaces.IFiltro _filtro;

        /// <summary>
        /// Leaves the repository and filter null, so GetData, and the exports that call it, fail
        /// with NullReferenceException when an instance is built this way.
        /// </summary>
        public AcumuladoPassageiros()
        { }

        public AcumuladoPassageiros(Interfaces.IRepository<Dashboard.Contexto.Models.ApcEventos> repo, Interfaces.IFiltro filtro)
        {
            this.repositorio = repo;
            this._filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            IQueryable<Dashboard.Contexto.Models.ApcEventos> lista;

            // Without any filter value the whole repository is listed, and the not-null
            // vehicle-code condition from getEspecifications is not applied.
            if (_filtro.ContemValores())
            {
                lista = repositorio.Find(getEspecifications());
            }
            else
            {
                lista = repositorio.List();
            }

            Grid.Grid grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.gridName = "Total Acumulado de Passageiros";

            // The title row appears only on screen; the Excel and PDF outputs start at the header
            // row.
            if (!export)
            {
                grid.addRow(new GridRow(new List<Components.Grid.Interfaces.ICell>()
                {
                    new GridTd()
                    {
                        InnerHtml = "Relatório de Acumulado de Passageiros", ColSpan = 4, Align = "center",CssClass = "TdTitle1"
                    }
                }));
            }
            

            grid.addRow(new GridRow(new List<Components.Grid.Interfaces.ICell>() { new GridTd() { InnerHtml = "Veículo", Align = "center" }, new GridTd() { InnerHtml = "Data", Align = "center" }, new GridTd() { InnerHtml = "Total de passageiros", Align = "center" } }) { CssClass = "trPersonalCinza trPersonalBorda1" });

            // Maps day to vehicle code to a bag holding "veiculo" (the label) and "total" (a boxed
            // int). Because the events are sorted by datahora first, the days are inserted in
            // ascending order.
            Dictionary<DateTime, Dictionary<int, Dictionary<string, Object>>> tabela = new Dictionary<DateTime, Dictionary<int, Dictionary<string, Object>>>();

            foreach(Dashboard.Contexto.Models.ApcEventos eventEntity in lista.OrderBy(p => p.datahora).ToList())
            {
                // Dropping the time part puts an event at 08:00 and one at 14:30 on the same date
                // into the same bucket.
                DateTime dia = eventEntity.datahora.Date;

                if (!tabela.ContainsKey(dia))
                {
                    tabela.Add(dia, new Dictionary<int, Dictionary<string, Object>>());
                }

                if (!tabela[dia].ContainsKey(eventEntity.codigoveiculo))
                {
                    tabela[dia].Add(eventEntity.codigoveiculo, new Dictionary<string, object>());
                }

                // A bucket without "total" is new, so the vehicle label is built once, as placa,
                // descricao and identificador joined by " - ", and the total starts at zero.
                if (!tabela[dia][eventEntity.codigoveiculo].ContainsKey("total"))
                {
                    tabela[dia][eventEntity.codigoveiculo].Add("veiculo", eventEntity.Veiculos.placa + " - " + eventEntity.Veiculos.descricao + " - " + eventEntity.Veiculos.identificador);
                    tabela[dia][eventEntity.codigoveiculo].Add("total", 0);
                }

                foreach(Dashboard.Contexto.Models.ApcEventosInfDin infDin in eventEntity.ApcEventosInfDins)
                {
                    // The total is stored as object, so it is cast back to int before qtdeentrada
                    // is added. For example, two events on the same day for one vehicle with
                    // entries of 3 and 5 yield 8.
                    tabela[dia][eventEntity.codigoveiculo]["total"] = infDin.qtdeentrada + ((int)tabela[dia][eventEntity.codigoveiculo]["total"]);
                }
            }
            
            // Alternates row styling: the first row gets no extra class, the second gets
            // trPersonalCinza, and so on. The pattern continues across day boundaries without
            // resetting.
            String classCss = "";

            foreach (var pair in tabela)
            {
                foreach(var par in pair.Value)
                {
                    GridRow row = new GridRow() { CssClass = classCss + " trPersonalBorda1" };

                    row.AddCell(new GridTd() { InnerHtml = par.Value["veiculo"].ToString() });
                    row.AddCell(new GridTd() { InnerHtml = pair.Key.ToShortDateString(), Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = par.Value["total"].ToString(), Align = "center" });

                    grid.addRow(row);

                    classCss = String.IsNullOrEmpty(classCss) ? "trPersonalCinza" : String.Empty;
                }
            }

            return new ViewModel.BaseViewModel(grid);
        }

        public string GenerateExcel()
        {
            // Uses the export variant, so the sheet omits the on-screen title row.
            var excel = new Dashboard.Dominio.Components.Excel(this.GetData(export: true) as BaseViewModel, "AcumuldoPassageiros");
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            var view = this.GetData(export: true) as BaseViewModel;

            // The PDF is built from this single grid.
            List<IHtmlString> grids = new List<IHtmlString>() { view.getGridHtml() };

            PDF pdf = new PDF(grids);

            pdf.setFileName("Acumulado de Passageiros");
            pdf.setHeader("Acumulado de Passageiros");
            // The grid's classes are styled here so the PDF renders the striping and borders
            // itself instead of relying on the site's stylesheet.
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
                            font-size:11px;
                        }

                        .tdData {
                            width: 79px;
                        }

                        .tablePersonalBorda tr {
                            height:20px;
                        }");
            pdf.GeneratePdf();
            return pdf.GetUrlPath();

        }

        /// <summary>
        /// Each CAMPO value matches a key read by getEspecifications. Only the identificador entry
        /// carries a FILTRAR query, which selects the distinct identifiers from veiculos.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtroRetorno = new FiltroJson();

            filtroRetorno.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "identificador",
                NOMEAMIGAVEL = "Identificador",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT IDENTIFICADOR FROM veiculos"
            });

            filtroRetorno.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "placa",
                NOMEAMIGAVEL = "Placa",
                TIPO = "texto"
            });

            filtroRetorno.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data"
            });

            return filtroRetorno.GetJson();
        }

        /// <summary>
        /// Starts from the vehicle-code-not-null condition and ANDs one condition for each filled
        /// field. A TIPO not matched by any branch adds nothing for that field.
        /// </summary>
        private IEspecificacao<Dashboard.Contexto.Models.ApcEventos> getEspecifications()
        {
            IEspecificacao<Dashboard.Contexto.Models.ApcEventos> spec = EspecificacaoApcEventos.CodigoVeiculoNotNull();

            if (_filtro.CampoContemValor("identificador"))
            {
                string TIPO = _filtro.PegarTipoFiltro("identificador");
                string VALOR = _filtro.PegarValorCampo("identificador");

                if (TIPO.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoApcEventos.IdentificadorIgual(VALOR));
                }
                else if (TIPO.Equals("diferente"))
                {
                    spec = spec.And(EspecificacaoApcEventos.IdentificadorDiferente(VALOR));
                }
                else if (TIPO.Equals("contem"))
                {
                    spec = spec.And(EspecificacaoApcEventos.ContemIdentificador(VALOR));
                }
                else if (TIPO.Equals("lista") || TIPO.Equals("selecionar"))
                {
                    // Splits on commas without trimming, so "A1,B2" gives ["A1","B2"] while "A1,
                    // B2" keeps a leading space on the second value.
                    List<string> VALORES = VALOR.Split(',').ToList();

                    spec = spec.And(EspecificacaoApcEventos.ListaIdentificadores(VALORES));

                }
            }

            if (_filtro.CampoContemValor("placa"))
            {
                string TIPO = _filtro.PegarTipoFiltro("placa");
                string VALOR = _filtro.PegarValorCampo("placa");

                if (TIPO.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoApcEventos.PlacaIgual(VALOR));
                }
                else if (TIPO.Equals("diferente"))
                {
                    spec = spec.And(EspecificacaoApcEventos.PlacaDiferente(VALOR));
                }
                else if (TIPO.Equals("contem"))
                {
                    spec = spec.And(EspecificacaoApcEventos.ContemPlaca(VALOR));
                }
                else if (TIPO.Equals("lista"))
                {
                    List<string> VALORES = VALOR.Split(',').ToList();

                    spec = spec.And(EspecificacaoApcEventos.ListaPlacas(VALORES));

                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string TIPO = _filtro.PegarTipoFiltro("data");
                string VALOR = _filtro.PegarValorCampo("data");

                if (TIPO.Equals("igual"))
                {
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException on text it cannot read.
                    spec = spec.And(EspecificacaoApcEventos.DataIgual(Convert.ToDateTime(VALOR)));
                }
                else if (TIPO.Equals("entre"))
                {
                    // A range needs the second value from PegarValor2Campo as its end date.
                    string VALOR2 = _filtro.PegarValor2Campo("data");
                    spec = spec.And(EspecificacaoApcEventos.DataEntre(Convert.ToDateTime(VALOR), Convert.ToDateTime(VALOR2)));
                }
                else if (TIPO.Equals("hoje"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataHoje());
                }
                else if (TIPO.Equals("ontem"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataOntem());
                }
                else if (TIPO.Equals("semana"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataSemana());
                }
                else if (TIPO.Equals("mes"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataMes());
                }
                else if (TIPO.Equals("ano"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataAno());
                }
                else if (TIPO.Equals("ultimos"))
                {
                    // Here VALOR is a count read as an integer; non-numeric text throws
                    // FormatException.
                    spec = spec.And(EspecificacaoApcEventos.DataUltimos(Convert.ToInt32(VALOR)));
                }
            }

            return spec;
        }

        /// <summary>
        /// The width argument is ignored.
        /// </summary>
        public void setTotalWidth(int width)
        {

        }

        /// <summary>
        /// Details and graph IDs are not supported for this report; both members throw
        /// NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }
    }
}
