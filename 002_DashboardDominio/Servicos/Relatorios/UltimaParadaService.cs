/*
 * Builds the "last stop" vehicle report from VeiculosUltimaParada records, fetched through a
 * specification assembled from the filter or, with no filter values, as the full repository list.
 * GetData groups the records by client reference and produces one striped grid page per reference,
 * showing each vehicle and the time elapsed since its stop. GenerateExcel and GeneratePDF both
 * start from GetData and pass the result to the Excel or PDF helper, returning that helper's URL
 * path. GetFilter advertises the filter fields to the UI, and getEspecifications reads back those
 * same field names and operators. The filter given to the constructor is the shared state all of
 * these read.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class UltimaParadaService : Dashboard.Dominio.Interfaces.Services
    {
        private Dashboard.Dominio.Interfaces.IRepository<Dashboard.Contexto.Models.VeiculosUltimaParada> repositorio;
        private Dashboard.Dominio.Interfaces.IFiltro _filtro;

        public UltimaParadaService() : base() { }
        /// <summary>
        /// Only this constructor sets repositorio, which GetData reads on every call.
        /// </summary>
        public UltimaParadaService(Dashboard.Dominio.Interfaces.IRepository<Dashboard.Contexto.Models.VeiculosUltimaParada> repo, Dashboard.Dominio.Interfaces.IFiltro filtro) 
        {
            this.repositorio = repo;
            _filtro = filtro;
        }
        public UltimaParadaService(Dashboard.Dominio.Interfaces.IFiltro filtro) : base() 
        {
            _filtro = filtro;
        }

        public Dashboard.Dominio.Interfaces.IViewModel GetData(bool export = false)
        {
            List<Dashboard.Contexto.Models.VeiculosUltimaParada> lstUltimaParada;

            // Captured once, so every row on every page measures elapsed time against the same
            // instant.
            DateTime now = DateTime.Now;

            // Without filter values the RefNotNull specification is not applied, but records
            // lacking a reference are still left out by the grouping below.
            if (_filtro.ContemValores())
                lstUltimaParada = repositorio.Find(getEspecifications()).ToList();
            else
                lstUltimaParada = repositorio.List().ToList();

            List<Dashboard.Dominio.Interfaces.IBaseViewModel> lstViewModels = new List<Dashboard.Dominio.Interfaces.IBaseViewModel>();

            // One page per distinct reference code; records whose codigoclientereferencia is null
            // appear on no page.
            foreach (int codigoRef in lstUltimaParada.Where(x => x.codigoclientereferencia.HasValue).Select(x => x.codigoclientereferencia.Value).Distinct())
            {

                // Filled from the first record in the group that has a loaded Referencias; it
                // stays empty if none has one, which leaves the grid name and title blank.
                string nomeReferencia = string.Empty;

                Grid.Grid grid = new Grid.Grid();
                grid.CssClass = "tablePersonalBorda";
                grid.addAttributes("width", "100%");

                Dashboard.Dominio.Components.Grid.GridRow gridRow = new Dashboard.Dominio.Components.Grid.GridRow();
                gridRow.AddCell(new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Identificador", Align = Dashboard.Dominio.Components.Grid.enAlign.center.ToString() });
                gridRow.AddCell(new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Descrição", Align = Dashboard.Dominio.Components.Grid.enAlign.center.ToString() });
                gridRow.AddCell(new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Placa", Align = Dashboard.Dominio.Components.Grid.enAlign.center.ToString() });
                gridRow.AddCell(new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Data Parada", Align = Dashboard.Dominio.Components.Grid.enAlign.center.ToString() });
                gridRow.AddCell(new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Tempo Parado", Align = Dashboard.Dominio.Components.Grid.enAlign.center.ToString() });
                grid.addHeader(gridRow);

                // Alternates between empty and "trPersonalCinza" after each row: rows 1, 3 and 5
                // get " trPersonalBorda1", while rows 2 and 4 get "trPersonalCinza
                // trPersonalBorda1", giving zebra striping.
                String CssClass = "";

                foreach (VeiculosUltimaParada dto in lstUltimaParada.Where(x => x.codigoclientereferencia.Equals(codigoRef)).ToList())
                {
                    if (String.IsNullOrEmpty(nomeReferencia) && dto.Referencias != null)
                        nomeReferencia = dto.Referencias.descricao;

                    // A stop 1 day, 2 hours and 30 minutes ago yields "1 dias 2 horas 30 minutos 0
                    // segundos"; Hours is the 0–23 remainder after whole days, and a datahora
                    // later than now gives negative parts.
                    TimeSpan difDate = now - dto.datahora;

                    Dashboard.Dominio.Components.Grid.GridRow gridRowData = new Dashboard.Dominio.Components.Grid.GridRow()
                    {
                        CssClass = CssClass + " trPersonalBorda1"
                    };

                    // Reads the Veiculos navigation property directly, so each record must come
                    // with its vehicle loaded.
                    gridRowData.AddCell(new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = dto.Veiculos.identificador });
                    gridRowData.AddCell(new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = dto.Veiculos.descricao });
                    gridRowData.AddCell(new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = dto.Veiculos.placa });
                    // Plain ToString, so the date format follows the current culture.
                    gridRowData.AddCell(new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = dto.datahora.ToString() });
                    gridRowData.AddCell(new Dashboard.Dominio.Components.Grid.GridTd()
                    {
                        InnerHtml = difDate.Days.ToString() + " dias " + difDate.Hours.ToString() + " horas " + difDate.Minutes.ToString() + " minutos " + difDate.Seconds.ToString() + " segundos"
                    });
                    grid.addRow(gridRowData);

                    CssClass = String.IsNullOrEmpty(CssClass) ? "trPersonalCinza" : string.Empty;
                }

                grid.gridName = nomeReferencia;

                Dashboard.Dominio.Interfaces.IBaseViewModel bi = new Dashboard.Dominio.ViewModel.BaseViewModel(grid);
                bi.Title = "Referência: " + nomeReferencia;
                lstViewModels.Add(bi);
            }

            Dashboard.Dominio.Interfaces.IViewModel viewModel = new Dashboard.Dominio.ViewModel.PagesBaseViewModel(lstViewModels);

            return viewModel;
        }

        public string GenerateExcel()
        {
            // Runs the same query and grid building as the screen, then writes the sheet under the
            // name "VeiculosUltimaParada" and returns the helper's URL path.
            Dashboard.Dominio.Interfaces.IBaseViewModel viewModel = (Dashboard.Dominio.Interfaces.IBaseViewModel)GetData(export: true);

            Excel excel = new Excel(viewModel, "VeiculosUltimaParada");

            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            String path = String.Empty;
            Dashboard.Dominio.Interfaces.IBaseViewModel viewModel = (Dashboard.Dominio.Interfaces.IBaseViewModel)GetData(true);
            List<System.Web.IHtmlString> listHtmlString = new List<System.Web.IHtmlString>();

            // Each reference page becomes one HTML block: the HTML-encoded title as an h1,
            // followed by the grid markup as produced.
            foreach (var vm in viewModel.getPages())
            {
                var htmlRelatorio = new System.Web.HtmlString("<h1>" + System.Web.HttpUtility.HtmlEncode(vm.Title) + "</h1>" + vm.getGridHtml());
                listHtmlString.Add(htmlRelatorio);
            }

            PDF pdf = new PDF(listHtmlString);

            pdf.setFileName("VeiculosUltimaParada");
            pdf.setHeader("Relatório de Última Parada de Veículos");
            // These selectors match the class names GetData assigns (tablePersonalBorda on the
            // table, trPersonalCinza on alternate rows), so renaming a class on either side loses
            // the styling.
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
            // All settings are applied before GeneratePdf, and GetUrlPath is read only after the
            // file has been generated.
            pdf.setOrientation("landscape");

            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }


        public System.Web.Mvc.JsonResult GetFilter()
        {
            Dashboard.Dominio.Interfaces.IFiltroJson json = new Dashboard.Dominio.ViewModel.FiltroJson();

            // Stays empty when no companies are selected, so the lookup queries below then list
            // every reference and every non-deleted vehicle.
            string where = string.Empty;

            //Verifica se há alguma empresa no filto
            if (this._filtro.CampoContemValor("empresas"))
            {
                String json_filtro = this._filtro.PegarValorCampo("empresas");
                List<String> lst = Newtonsoft.Json.JsonConvert.DeserializeObject<List<String>>(json_filtro);
                // Keeps only entries that parse as integers: ["3","x","7"] becomes " and
                // CODIGOEMPRESA in (3,7)", and if no entry is numeric no clause is added at all.
                List<String> codigos = lst.Where(x => { int codigo; return int.TryParse(x, out codigo); }).ToList();

                if (codigos.Count > 0)
                    where = " and CODIGOEMPRESA in (" + String.Join(",", codigos) + ")";
            }

            // The CAMPO and OPERADORES values must match the names and types that
            // getEspecifications checks ("horasParado" with "maior", "referencia" and "veiculo"
            // with "selecionar"), otherwise a chosen filter is ignored.
            json.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel()
            {
                CAMPO = "horasParado",
                NOMEAMIGAVEL = "Horas parado",
                TIPO = "numero",
                OPERADORES = "maior"
            });

            json.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel()
            {
                CAMPO = "referencia",
                NOMEAMIGAVEL = "Cliente/Referência",
                TIPO = "numero",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM referencias WHERE 1" + where,
                OPERADORES = "selecionar"
            });

            json.AddFiltro(new Dashboard.Dominio.ViewModel.FiltroDisponivel()
            {
                CAMPO = "veiculo",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "numero",
                FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + where,
                OPERADORES = "selecionar"
            });

            return json.GetJson();
        }

        /**
        * Retorna as especificações do filtro
        * @return IEspecificacao<VeiculosUltimaParada>
        */
        private Dashboard.Dominio.Interfaces.IEspecificacao<Dashboard.Contexto.Models.VeiculosUltimaParada> getEspecifications()
        {
            // Starts from the non-null-reference rule, and each filter field that has a value
            // narrows it with And, so all conditions must hold at once.
            Dashboard.Dominio.Interfaces.IEspecificacao<Dashboard.Contexto.Models.VeiculosUltimaParada> spec = EspecificacaoVeiculoUltimaParada.RefNotNull();

            if (this._filtro.CampoContemValor("empresas"))
            {
                String tipo = this._filtro.PegarTipoFiltro("empresas");
                var valor = this._filtro.PegarValorCampo("empresas");

                // Companies are applied only for type "lista", where the value is a JSON integer
                // array; an empty array adds no condition.
                if (tipo.Equals("lista"))
                {
                    List<int> lst_dest = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(valor);
                    if (lst_dest.Count > 0)
                        spec = spec.And(EspecificacaoVeiculoUltimaParada.ListaEmpresas(lst_dest));
                }
            }

            if (this._filtro.CampoContemValor("referencia"))
            {
                String tipo = this._filtro.PegarTipoFiltro("referencia");
                var valor = this._filtro.PegarValorCampo("referencia");

                if (tipo.Equals("selecionar"))
                {
                    // The value is a comma-separated string split without trimming, so "4,9"
                    // becomes ["4","9"] before being handed to the specification.
                    List<string> lst = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoVeiculoUltimaParada.ListaReferencias(lst));
                }
            }

            if (this._filtro.CampoContemValor("veiculo"))
            {
                String tipo = this._filtro.PegarTipoFiltro("veiculo");
                var valor = this._filtro.PegarValorCampo("veiculo");

                if (tipo.Equals("selecionar"))
                {
                    List<string> lst = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoVeiculoUltimaParada.ListaVeiculos(lst));
                }
            }

            if (this._filtro.CampoContemValor("horasParado"))
            {
                String tipo = this._filtro.PegarTipoFiltro("horasParado");
                var valor = this._filtro.PegarValorCampo("horasParado");

                // Convert.ToInt32 throws on non-numeric text, and any operator other than "maior"
                // is ignored.
                if (tipo.Equals("maior"))
                    spec = spec.And(EspecificacaoVeiculoUltimaParada.HorasMaior(Convert.ToInt32(valor)));
            }

            return spec;
        }

        public void setTotalWidth(int width)
        {
        }

        public Dashboard.Dominio.Interfaces.IViewModel GetDataDetalhamento()
        {
            return null;
        }

        public void setGraphID(string id)
        {
        }
    }
}
