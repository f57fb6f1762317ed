/*
 * Builds a per-vehicle passenger report from vehicle events as grid tables, either as one combined
 * grid for on-screen display or as one grid per vehicle for export. GetData loads the events,
 * either through a specification assembled from the filter or all of them, then walks each
 * distinct vehicle code. For each vehicle it emits a vehicle title row, a seven-column header and
 * one row per event in time order. GenerateExcel and GeneratePDF both call GetData in export mode
 * and pass its grids to the Excel and PDF builders. GetFilter advertises the identificador, placa
 * and data fields that getEspecifications later reads back from the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Grid;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class PassageirosPorVeiculoService : Dashboard.Dominio.Interfaces.Services
    {
        /// <summary>
        /// Source of events; GetData needs it and the filter below, both set only by the
        /// two-argument constructor.
        /// </summary>
        private Dashboard.Dominio.Interfaces.IRepository<ApcEventos> repositorio;
        private Dashboard.Dominio.Interfaces.IFiltro _filtro;
        public PassageirosPorVeiculoService()
        {
        }
        public PassageirosPorVeiculoService(Dashboard.Dominio.Interfaces.IRepository<ApcEventos> repo,IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }
        /// <summary>
        /// With export false, one grid holds a title row and, per vehicle, a spacer, a vehicle row,
        /// a header and event rows; with export true, each vehicle gets its own grid with no title
        /// row.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            // Without filter values every event is listed, so the CodigoVeiculoNotNull condition
            // from getEspecifications is not applied on this path.
            var list = (_filtro.ContemValores()) ? repositorio.Find(getEspecifications()) : repositorio.List();
            var listGrids = new List<Grid.Grid>();
            Grid.Grid grid = new Grid.Grid();
            if(!export)
            {
                grid.CssClass = "tablePersonalBorda";
                grid.addAttributes("width","100%");
                grid.addRow(new GridRow(new List<ICell>{
                    new GridTd(){
                        InnerHtml="Relatório de Passageiros por Veículo",
                        ColSpan=7,
                        Align="center",
                        CssClass="TdTitle1"
                    }
                }));
            }
            // Materialised with ToList so the outer loop iterates a fixed set of vehicle codes.
            foreach(int codVeiculo in list.Select(p=>p.codigoveiculo).Distinct().ToList())
            {
                // Descriptive vehicle fields come from the first event with this code, so all
                // events of one code are shown under that event's vehicle data.
                ApcEventos veiculo = list.First(p=>p.codigoveiculo.Equals(codVeiculo));
                if(export)
                {
                    // Replaces the grid created above, so in export mode each vehicle's rows start
                    // in a fresh table named after its identificador.
                    grid = new Grid.Grid();
                    grid.CssClass = "tablePersonalBorda tableVeiculo";
                    grid.addAttributes("width","100%");
                    grid.gridName = " Identificador " + veiculo.Veiculos.identificador;
                }
                else{
                    // Seven empty cells separate vehicles inside the single screen grid and match
                    // the seven report columns.
                    grid.addEmptyRow(7);                    
                }
                grid.addRow(new GridRow(new List<ICell>{
                    new GridTd(){
                        InnerHtml="Veículo: " + codVeiculo + 
                                  " - " + veiculo.Veiculos.descricao + 
                                  " Placa: " + veiculo.Veiculos.placa +
                                  " Identificador: " + veiculo.Veiculos.identificador,
                        ColSpan=7,
                        CssClass="TdTitle2"
                    }
                }));
                // Seven header cells, in the same order as the seven cells each event row adds
                // below.
                grid.addRow(new GridRow(new List<ICell>{
                    new GridTd(){
                        InnerHtml="Referência/Endereço",
                        Align="center"
                    },
                    new GridTd(){
                        InnerHtml="Data",
                        Align="center",
                        CssClass="tdData"
                    },
                    new GridTd(){
                        InnerHtml="Motorista",
                        Align="center",
                        CssClass="tdMotorista"
                    },
                    new GridTd(){
                        InnerHtml="Nº passageiros anterior",
                        Align="center"
                    },
                    new GridTd(){
                        InnerHtml="Quantidade de embarques",
                        Align="center"
                    },
                    new GridTd(){
                        InnerHtml="Quantidade de desembarques",
                        Align="center"
                    },
                    new GridTd(){
                        InnerHtml="Nº passageiros atual",
                        Align="center"
                    },
                }
                ){CssClass="trPersonalCinza trPersonalBorda1 trHeader"});

                // Per-vehicle running state: cor is the stripe class of the next row, z the
                // previous row's passenger total and dtAtual the previous row's date.
                var cor = "";
                var z = 0;
                var dtAtual = DateTime.Now;
                foreach(ApcEventos model in list
                                                .Where(p=>p.codigoveiculo.Equals(codVeiculo))
                                                .OrderBy(p=>p.datahora)
                                                .ToList())
                {
                    int entrada = 0;
                    int saida = 0;
                    // Restarts the previous-count column at zero on a new day; e.g. if Monday's
                    // last event had totalpessoas 12, Tuesday's first row shows 0, not 12. At the
                    // first row z is already 0, so the starting DateTime.Now value has no effect.
                    if(!dtAtual.Date.Equals(model.datahora.Date) && !z.Equals(0))
                    {
                        z=0;
                    }
                    // Boardings and alightings are summed over all dynamic-info records of the
                    // event; with none, both stay 0.
                    foreach(ApcEventosInfDin info in model.ApcEventosInfDins)
                    {
                        entrada += info.qtdeentrada;
                        saida += info.qtdesaida;
                    }
                    var gridRow = new GridRow(){CssClass=cor+" trPersonalBorda1"};
                    // A terminal name, when present, replaces the street address in the first
                    // column.
                    if(!string.IsNullOrEmpty(model.terminal))
                    {
                        gridRow.AddCell(new GridTd(){InnerHtml=model.terminal});
                    }
                    else
                    {
                        // Address is assembled as endereco, then ", numero" and ", bairro" only
                        // when present, then ", cidade" and " - uf"; with no number and no bairro
                        // it reads "endereco, cidade - uf".
                        string endereco = string.Empty;
                        endereco += model.endereco;
                        if(model.numero.HasValue)
                        {
                            endereco += ", " + model.numero.ToString();
                        }
                        if(!String.IsNullOrEmpty(model.bairro))
                        {
                            endereco+= ", " + model.bairro;
                        }
                        endereco += ", " + model.cidade;
                        endereco += " - " + model.uf;
                        gridRow.AddCell(new GridTd(){InnerHtml=endereco});
                    }
                    // Default DateTime.ToString, so the format follows the current culture.
                    gridRow.AddCell(new GridTd(){InnerHtml=model.datahora.ToString(),CssClass="tdData",Align="center"});
                    gridRow.AddCell(new GridTd(){InnerHtml=model.motorista,CssClass="tdMotorista",Align="center"});
                    // Previous-count column shows z, the total of the preceding event of the same
                    // vehicle on the same day.
                    gridRow.AddCell(new GridTd(){InnerHtml=z.ToString(),Align="center"});
                    gridRow.AddCell(new GridTd(){InnerHtml=entrada.ToString(),Align="center"});
                    gridRow.AddCell(new GridTd(){InnerHtml= saida.ToString(),Align="center"});
                    // The current count is the event's stored totalpessoas, not derived from the
                    // previous count plus boardings minus alightings.
                    gridRow.AddCell(new GridTd(){InnerHtml=model.totalpessoas.ToString(),Align="center"});
                    grid.addRow(gridRow);
                    // Alternates stripes: first row has no colour class, second gets
                    // trPersonalCinza, and so on; cor is redeclared per vehicle, so each vehicle
                    // starts unstriped.
                    cor = (string.IsNullOrEmpty(cor)) ? "trPersonalCinza" : string.Empty;
                    // Carries this event's total and date into the next iteration for the
                    // previous-count column and the day check.
                    z = model.totalpessoas;
                    dtAtual = model.datahora.Date;
                }
                if(export)
                {
                    listGrids.Add(grid);
                }
            }
            IBaseViewModel model2;
            // listGrids is empty when not exporting, and also when exporting with no events, in
            // which case the untouched initial grid is returned.
            if(listGrids.Count.Equals(0))
            {
                model2 = new BaseViewModel(grid);
            }
            else
            {
                model2 = new BaseViewModel(listGrids);
            }
            return model2;
        }

        public string GenerateExcel()
        {
            // Export mode, so the Excel builder receives one grid per vehicle; the returned value
            // is the path the builder reports after generating the file.
            Excel excel = new Excel((IBaseViewModel)GetData(true),"PassageirosPorVeiculo","");
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            // Each per-vehicle grid is rendered to HTML separately and all of them go into a
            // single landscape PDF.
            IBaseViewModel obj = (IBaseViewModel)GetData(true);
            List<System.Web.IHtmlString> html = new List<System.Web.IHtmlString>();
            foreach(Grid.Grid grid in obj.getGrids())
            {
                html.Add(grid.getHtml());
            }
            
            PDF pdf = new PDF(html);
            pdf.setFileName("Passageiros por veículo");
            pdf.setHeader("Passageiros por Veículo");
            pdf.setOrientation("landscape");
            // Styles the class names assigned in GetData (tableVeiculo, TdTitle2, trPersonalCinza,
            // tdMotorista, tdData), fixing widths of the date and driver columns.
            pdf.AddCss(@"
                        td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .tableVeiculo{
                            font-family:arial;
                            font-size:11px;
                            border-bottom: 1px solid black;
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
        
                        .tdMotorista {
                            width: 100px;
                        }

                        .tdData {
                            width: 79px;
                        }

                        .tablePersonalBorda tr {
                            height:35px;
                        }");
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        public System.Web.Mvc.JsonResult GetFilter()
        {
            // CAMPO values here are the keys getEspecifications reads; only identificador carries
            // a FILTRAR query.
            IFiltroJson obj = new FiltroJson();
            obj.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "identificador",
                NOMEAMIGAVEL = "Identificador",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT IDENTIFICADOR FROM veiculos"
            });

            obj.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "placa",
                NOMEAMIGAVEL = "Placa",
                TIPO = "texto"
            });

            obj.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data"
            });
            return obj.GetJson();
        }

        /// <summary>
        /// Starts from a non-null vehicle code condition and ANDs one condition per filled field,
        /// chosen by its filter type; an unrecognised type adds nothing for that field.
        /// </summary>
        private IEspecificacao<ApcEventos> getEspecifications()
        {
            IEspecificacao<ApcEventos> spec = EspecificacaoApcEventos.CodigoVeiculoNotNull();
            if (_filtro.CampoContemValor("identificador"))
            {
                string tipo = _filtro.PegarTipoFiltro("identificador");
                string value = _filtro.PegarValorCampo("identificador");
                if (tipo.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoApcEventos.IdentificadorIgual(value));
                }
                else if (tipo.Equals("diferente"))
                {
                    spec = spec.And(EspecificacaoApcEventos.IdentificadorDiferente(value));
                }
                else if (tipo.Equals("contem"))
                {
                    spec = spec.And(EspecificacaoApcEventos.ContemIdentificador(value));
                }
                else if (tipo.Equals("lista") || tipo.Equals("selecionar"))
                {
                    // identificador accepts both "lista" and "selecionar" as a comma list; Split
                    // does not trim, so "A, B" yields "A" and " B".
                    var list = value.Split(',').ToList();
                    spec = spec.And(EspecificacaoApcEventos.ListaIdentificadores(list));
                }
            }
            if (_filtro.CampoContemValor("placa"))
            {
                string tipo = _filtro.PegarTipoFiltro("placa");
                string value = _filtro.PegarValorCampo("placa");
                if (tipo.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoApcEventos.PlacaIgual(value));
                }
                else if (tipo.Equals("diferente"))
                {
                    spec = spec.And(EspecificacaoApcEventos.PlacaDiferente(value));
                }
                else if (tipo.Equals("contem"))
                {
                    spec = spec.And(EspecificacaoApcEventos.ContemPlaca(value));
                }
                else if (tipo.Equals("lista"))
                {
                    // Unlike identificador, placa treats only "lista" as a comma list;
                    // "selecionar" adds no condition.
                    var list = value.Split(',').ToList();
                    spec = spec.And(EspecificacaoApcEventos.ListaPlacas(list));
                }
            }
            if (_filtro.CampoContemValor("data"))
            {
                string tipo = _filtro.PegarTipoFiltro("data");
                string value = _filtro.PegarValorCampo("data");
                if (tipo.Equals("igual"))
                {
                    // Convert.ToDateTime parses using the current culture and throws
                    // FormatException on text it cannot parse.
                    spec = spec.And(EspecificacaoApcEventos.DataIgual(Convert.ToDateTime(value)));
                }
                else if (tipo.Equals("entre"))
                {
                    // "entre" reads its upper bound from the field's second value.
                    string value2 = _filtro.PegarValor2Campo("data");
                    spec = spec.And(EspecificacaoApcEventos.DataEntre(Convert.ToDateTime(value), Convert.ToDateTime(value2)));
                }
                else if (tipo.Equals("hoje"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataHoje());
                }
                else if (tipo.Equals("ontem"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataOntem());
                }
                else if (tipo.Equals("semana"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataSemana());
                }
                else if (tipo.Equals("mes"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataMes());
                }
                else if (tipo.Equals("ano"))
                {
                    spec = spec.And(EspecificacaoApcEventos.DataAno());
                }
                else if (tipo.Equals("ultimos"))
                {
                    // value is parsed as an integer count; non-numeric text throws
                    // FormatException.
                    spec = spec.And(EspecificacaoApcEventos.DataUltimos(Convert.ToInt32(value)));
                }
            }
            return spec;
        }

        /// <summary>
        /// Width is ignored; this report has no width-dependent layout.
        /// </summary>
        public void setTotalWidth(int width) { }

        /// <summary>
        /// Graph and detail operations are not offered by this report, so callers must not invoke
        /// them.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }
    }
}
