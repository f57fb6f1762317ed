/*
 * Builds a planned-routes report from a Firebird database. GetData turns the route codes chosen in
 * the filter into an IN list, loads each route's segments with sector, macro-sector, instruction
 * and point coordinates, and makes one grid page per route with distance totals by segment type
 * and an efficiency percentage. GenerateExcel and GeneratePDF both start from that page model, and
 * the PDF reads the raw rows stored under "DadosRota". LoadSetoresRotas and GetParams fill the
 * sector and route filter lists through stored procedures. GetData relies on the Firebird context,
 * which only the constructor taking a connection string sets.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class RotasPlanejadasGeoCodeService : Services
    {
        /// <summary>
        /// Filter supplying the "setoresrotas" selection read by GetData and passed on to the Excel
        /// export; the parameterless constructor leaves it null.
        /// </summary>
        private readonly IFiltro _filtro;
        private readonly string connectionString;
        /// <summary>
        /// Firebird context used by GetData; only the three-argument constructor assigns it, so
        /// GetData needs an instance built that way.
        /// </summary>
        private readonly DbContext contextFirebird;

        public const string TIPO_VEICULO = "vei";
        /// <summary>
        /// Written by setTotalWidth as the given width less 25.
        /// </summary>
        private int TotalWidth { get; set; }

        /// <summary>
        /// When set, GetData copies it into the returned model's indexPagina; otherwise that index
        /// keeps its default.
        /// </summary>
        public int? Page { get; set; }

        public RotasPlanejadasGeoCodeService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public RotasPlanejadasGeoCodeService()
        {
        }

        /// <summary>
        /// Keeps the connection string and opens a Firebird context from it through
        /// ContextConfigService.
        /// </summary>
        public RotasPlanejadasGeoCodeService(IFiltro filtro, string connectionString)
        {
            ContextConfigService ctxSrv = new ContextConfigService();
            _filtro = filtro;
            //Loga no Firebird
            this.connectionString = connectionString;
            contextFirebird = ctxSrv.ConfigFirebird(connectionString);
        }

        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> resultPaginas = new List<IBaseViewModel>();
            int count = 0;
            bool ultimaPagina = false;

            // The value is split on commas, stripped of spaces and single quotes, and filtered to
            // integers, which are then re-printed, so "'007', x, 12" becomes "7,12". Because the
            // result is interpolated into the SQL below, only re-formatted numbers reach the
            // query; a null filter value becomes an empty string.
            string codigosRotas = string.Join(",", (Convert.ToString(_filtro.PegarValorCampo("setoresrotas")) ?? string.Empty)
                .Split(',')
                .Select(c => c.Trim().Trim('\'').Trim())
                .Where(c =>
                {
                    int n;
                    return int.TryParse(c, out n);
                })
                .Select(c => int.Parse(c).ToString()));

            // With no valid code the query becomes IN (NULL), which is valid syntax and matches no
            // route, so GetData returns an empty page list.
            if (string.IsNullOrEmpty(codigosRotas))
            {
                codigosRotas = "NULL";
            }

            // LEFT JOINs keep a route even when it has no segments; it then yields one row with
            // empty segment fields. A segment with several points in setores_rotas_pacman yields
            // one row per point, and each of those rows adds its distance to the totals. There is
            // no ORDER BY, so row order within a route is whatever the database returns.
            string sql = $@"SELECT sr.codigo codigorota, ms.descricao descmacrosetor, s.descricao descsetor, sr.descricao, srt.sequencia, srt.rua, srt.transversal_inicio,
                                     srt.transversal_fim, srt.distancia, rti.descricao instrucao, srt.tipo, srp.latitude, srp.longitude
                                FROM setores_rotas sr
                                LEFT JOIN setores s ON s.codigo = sr.codigosetor
                                LEFT JOIN macrosetores ms ON ms.codigo = s.codigomacrosetor
                                LEFT JOIN setores_rotas_trechos srt ON srt.codigorota = sr.codigo
                                LEFT JOIN setores_rotas_pacman srp ON srp.codigotrecho = srt.codigo
                                LEFT JOIN rotas_trechos_instrucoes rti ON rti.codigo = '0' || srt.instrucao
                               WHERE sr.CODIGO in ({codigosRotas})";

            // Rows are materialised and then grouped in memory by route code; each group becomes
            // one page, in order of first appearance.
            var dados = contextFirebird.Database.SqlQuery<SetoresRotasTrechosFirebird>(sql).ToList().GroupBy(x => x.CodigoRota).AsEnumerable();

            // Group count, used to flag the last page.
            var qtd = dados.Count();

            foreach (var item in dados)
            {
                if (item != null)
                {
                    List<SetoresRotasTrechosFirebird> lstRota = item.ToList();
                    // First row of the route supplies the sector, macro-sector and route
                    // description shown in the page header.
                    SetoresRotasTrechosFirebird headerRota = lstRota.FirstOrDefault();
                    Grid.Grid gridRota = new Grid.Grid
                    {
                        CssClass = "tablePersonalBorda"
                    };

                    gridRota.addAttributes("width", "100%");

                    Dominio.Components.Grid.GridRow header = new Dominio.Components.Grid.GridRow();

                    header.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = "Sequencia", Align = "Center" });
                    header.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = "Rua", Align = "Left" });
                    header.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = "Distancia", Align = "Center" });
                    header.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = "Instrução", Align = "Left" });
                    header.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = "Tipo Trecho", Align = "Center" });

                    gridRota.addHeader(header);

                    // Distances accumulate in metres (the cells append "m") and are divided by
                    // 1000 for the km labels.
                    float distanciaTotal = 0;
                    float distanciaColeta = 0;
                    float distanciaDeslocamento = 0;
                    float distanciaManual = 0;

                    foreach (var row in lstRota)
                    {
                        Dominio.Components.Grid.GridRow grdrow = new Dominio.Components.Grid.GridRow
                        {
                            CssClass = "trPersonalBorda"
                        };

                        string coleta = string.Empty;

                        string rua = row.Rua;
                        // Reverse geocoding runs only when the street is empty and both
                        // coordinates exist. Coordinates are stored scaled by one million, so
                        // -23550520 becomes -23.550520.
                        if (string.IsNullOrEmpty(rua) && row.Latitude.HasValue && row.Longitude.HasValue)
                        {
                            decimal lat = (decimal) row.Latitude.Value / 1000000;
                            decimal lng = (decimal) row.Longitude.Value / 1000000;

                            Endereco endereco = GeocodeService.Instance.GetAddress(lat, lng);

                            // Writing back into row.Rua lets the PDF, which reads the same row
                            // objects from "DadosRota", show the geocoded street too. When no
                            // address comes back the text is just ", ".
                            row.Rua = rua = endereco?.Rua + ", " + endereco?.Numero;
                        }

                        grdrow.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = row.Sequencia, Align = "center" });
                        grdrow.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = rua });
                        grdrow.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = row.distancia + "m", Align = "Right" });
                        grdrow.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = row.Instrucao, Align = "Left" });

                        distanciaTotal += row.distancia;

                        // Type is compared trimmed and upper-cased: null or "DS" counts as
                        // collection, "DN" as travel, anything else as manual collection.
                        // GeneratePDF repeats this rule, so a change here must be made there as
                        // well.
                        if (row.tipo == null || row.tipo.Trim().ToUpper().Equals("DS"))
                        {
                            distanciaColeta += row.distancia;
                            coleta = "Coleta";
                        }
                        else if (row.tipo.Trim().ToUpper().Equals("DN"))
                        {
                            distanciaDeslocamento += row.distancia;
                            coleta = "Deslocamento";
                        }
                        else
                        {
                            distanciaManual += row.distancia;
                            coleta = "Coleta Manual";
                        }
                        grdrow.AddCell(new Dominio.Components.Grid.GridTd() { InnerHtml = coleta, Align = "center" });

                        gridRota.addRow(grdrow);
                    }

                    var vm = new BaseViewModel(gridRota);
                    // Efficiency is (manual + collection) / total × 100; e.g. 3000 m collection,
                    // 500 m manual and 1500 m travel give 3500 / 5000 = 70.00%. A zero total
                    // divides by 1 instead, giving 0.00%. The number format follows the current
                    // culture.
                    var calc = (string.Format("{0:#,##0.00}", ((distanciaManual + distanciaColeta) / (distanciaTotal == 0 ? 1 : distanciaTotal) * 100)) + "%");
                    // The row list itself is stored; GeneratePDF casts it back to
                    // List<SetoresRotasTrechosFirebird>, so the type must stay the same.
                    vm.dados.Add("DadosRota", lstRota);
                    vm.dados.Add("Setor", headerRota.DescSetor);
                    vm.dados.Add("MacroSetor", headerRota.DescMacroSetor);
                    vm.dados.Add("Rota", headerRota.Descricao);
                    vm.dados.Add("DistTotal", (distanciaTotal / 1000).ToString("#,##0.00") + "km ");
                    vm.dados.Add("DistColeta", (distanciaColeta / 1000).ToString("#,##0.00") + "km ");
                    vm.dados.Add("DistDeslocamento", (distanciaDeslocamento / 1000).ToString("#,##0.00") + "km ");
                    vm.dados.Add("DistManual", (distanciaManual / 1000).ToString("#,##0.00") + "km ");
                    vm.dados.Add("Eficiencia", calc.ToString());

                    // Page caption repeats the header values and the same km figures stored in
                    // dados, in a single line.
                    gridRota.gridName = "SETOR: " + headerRota.DescSetor + " | MACRO SETOR: " + headerRota.DescMacroSetor + " | ROTA: " + headerRota.Descricao +
                                        " | Distância Total: " + (distanciaTotal / 1000).ToString("#,##0.00") + "km " +
                                        " | Distância Coleta: " + (distanciaColeta / 1000).ToString("#,##0.00") + "km " +
                                        " | Distância Deslocamento: " + (distanciaDeslocamento / 1000).ToString("#,##0.00") + "km " +
                                        " | Distância Manual: " + (distanciaManual / 1000).ToString("#,##0.00") + "km " +
                                        " | Eficiência: " + calc;
                    // Pages are numbered from 0 in group order. The flag is true only for the
                    // group at position qtd - 1, so after the loop ultimaPagina is true whenever
                    // at least one route was found and false when there were none.
                    vm.indexPagina = count;
                    vm.ultimaPagina = count == qtd - 1;
                    ultimaPagina = vm.ultimaPagina;

                    resultPaginas.Add(vm);
                    count++;
                }
            }

            var data = new PagesBaseViewModel(resultPaginas)
            {
                ultimaPagina = ultimaPagina
            };

            // A requested page only sets the index; all routes are still built and returned.
            if (Page != null)
            {
                data.indexPagina = Page.Value;
            }

            data.dados.Add("Titulo", "Relatório de Rotas Planejadas");

            return data;
        }

        /// <summary>
        /// Expects setores as a JSON array of strings. The route procedure runs once per sector,
        /// and a failure for one sector is logged and skipped, so the list may hold only some
        /// sectors' routes. All routes go into one list under "setoresrotas".
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSetoresRotas(string connectionString, string setores)
        {
            Dictionary<string, List<SelectListItem>> dados = new Dictionary<string, List<SelectListItem>>();

            List<SelectListItem> listaSetoresRotas = new List<SelectListItem>();

            List<string> lstSetores = JsonConvert.DeserializeObject<List<string>>(setores);

            Dictionary<string, object> parametros = new Dictionary<string, object>();

            foreach (var setor in lstSetores)
            {
                // The same parameter dictionary is reused, so it is cleared before each sector's
                // code is added.
                parametros.Clear();
                parametros.Add($"codigosetor", setor);

                try
                {
                    foreach (var rota in Util.ExecutarProcedure<SetoresRotasFirebird>(connectionString, "SETORESROTAS_GIS_DASHBOARD", parametros).ToList())
                    {
                        listaSetoresRotas.Add(new SelectListItem()
                        {
                            Value = rota.Codigo.ToString(),
                            Text = rota.Descricao
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            // Sorting is by Value as text, so code "10" comes before "9".
            dados.Add("setoresrotas", listaSetoresRotas.OrderBy(x => x.Value).ToList());

            return dados;
        }

        /// <summary>
        /// Loads all sectors, optionally narrowed to the given company codes, then the route list
        /// through the same procedure as LoadSetoresRotas, called with -1 as codigosetor. Any
        /// exception is logged and the lists built so far are still returned.
        /// </summary>
        public IViewModel GetParams(string connectionString, string Empresas)
        {
            BaseViewModel dados = new BaseViewModel();

            List<SelectListItem> listaSetores = new List<SelectListItem>();

            Dictionary<string, object> parametros = new Dictionary<string, object>();

            try
            {
                //Busca os Setores
                List<SetoresFirebird> lstSetores = Util.ExecutarProcedure<SetoresFirebird>(connectionString, "SETORES_GIS_DASHBOARD", parametros);
                // A null, empty or "[]" company list means no filtering; otherwise it must be a
                // JSON array of integers matched against CodigoEmpresa.
                if (!string.IsNullOrEmpty(Empresas) && !Empresas.Trim().Equals("[]"))
                {
                    List<int> empresas = JsonConvert.DeserializeObject<List<int>>(Empresas);
                    lstSetores = lstSetores.Where(x => empresas.Contains(x.CodigoEmpresa)).ToList();
                }

                //Converte os Setores em Listas
                listaSetores = lstSetores.Select(s => new SelectListItem
                {
                    Value = s.Codigo.ToString(),
                    Text = s.Descricao
                }).ToList();

                //Insere na Dados
                dados.dados.Add("setores", listaSetores.OrderBy(x => x.Text).ToList());

                //Busca as rotas
                parametros.Clear();
                parametros.Add($"codigosetor", -1);

                var rotas = Util.ExecutarProcedure<SetoresRotasFirebird>(connectionString, "SETORESROTAS_GIS_DASHBOARD", parametros);

                //Converte os Rotas em Listas
                listaSetores = rotas.Select(r => new SelectListItem
                {
                    Value = r.Codigo.ToString(),
                    Text = r.Descricao
                }).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            //Insere na Dados
            dados.dados.Add("setoresrotas", listaSetores.OrderBy(x => x.Text).ToList());

            return dados;
        }

        /// <summary>
        /// Stores the width less 25 in TotalWidth.
        /// </summary>
        public void setTotalWidth(int width)
        {
            TotalWidth = width - 25;
        }

        /// <summary>
        /// Not supported by this report: callers always get NotSupportedException.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by this report: callers always get NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by this report: callers always get NotSupportedException.
        /// </summary>
        public JsonResult GetFilter()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs the full query, including any reverse geocoding, and passes the page model and the
        /// filter to the Excel builder; returns the generated file's URL path.
        /// </summary>
        public string GenerateExcel()
        {
            // The result of GetData is a PagesBaseViewModel, cast here to IBaseViewModel for the
            // Excel builder.
            Excel excel = new Excel((IBaseViewModel)GetData(true), "RotasPlanejadas", "", true, _filtro);

            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            // Runs the full query again, independently of any earlier GetData call, and cast so
            // its pages can be walked.
            var data = (IBaseViewModel)GetData(true);

            List<IHtmlString> listHtml = new List<IHtmlString>();

            // Interpolated string, so CSS braces are doubled; the class names match the table and
            // div markup built below.
            var css = $@"
                .tableAllBorders {{
                    border-collapse: collapse;
                    border-spacing: 0;
                    border-top-color: black;
                    border-top-width: 1px;
                    border-top-style: solid;
                    border-left-color: black;
                    border-left-width: 1px;
                    border-left-style: solid;
                    width: 100%;
                }}

                .tableAllBorders td {{
                    border-collapse: collapse;
                    border-spacing: 0;
                    border-right-color: black;
                    border-right-width: 1px;
                    border-right-style: solid;
                    border-bottom-color: black;
                    border-bottom-width: 1px;
                    border-bottom-style: solid;
                    padding: 4px;
                    font-size: 8px;
                }}

                .divData {{
                    margin-top: 2px;
                    margin-bottom: 10px;
                    font-size: 10px;
                }}";

            // One HTML block per route page. Besides the grid's columns it adds the previous and
            // next cross streets, taken straight from the stored rows.
            foreach (IBaseViewModel view in data.getPages())
            {
                StringBuilder content = new StringBuilder();

                // Header values are the preformatted strings stored by GetData, so the km and
                // percentage text matches the grid caption.
                content.Append($@"<div class='divData'>
                            <div>
                                Setor: {view.dados["Setor"]}<br/>
                                Macro Setor: {view.dados["MacroSetor"]}<br/>
                                Rota: {view.dados["Rota"]}<br/>
                                Distância Total: {view.dados["DistTotal"]}
                                &nbsp;&nbsp;&nbsp;&nbsp;Distância Coleta: {view.dados["DistColeta"]} 
                                &nbsp;&nbsp;&nbsp;&nbsp;Distância Deslocamento: {view.dados["DistDeslocamento"]}
                                &nbsp;&nbsp;&nbsp;&nbsp;Distância Manual: {view.dados["DistManual"]}
                                &nbsp;&nbsp;&nbsp;&nbsp;Eficiência: {view.dados["Eficiencia"]}<br/>
                            </div>
                            <table class='tableAllBorders' width='100%'>
	                            <thead class='GridThead'>
		                            <tr>
			                            <td width='50' align='Center'>Sequencia</td>
			                            <td align='Left'>Rua</td>
			                            <td align='Left'>Transversal Anterior</td>
			                            <td align='Left'>Transversal Posterior</td>
			                            <td width='50' align='Center'>Distancia</td>
			                            <td width='85' align='Left'>Instrução</td>
			                            <td width='64' align='Center'>Tipo Trecho</td>
		                            </tr>
	                            </thead>
                                <tbody class='GridTbody'>");

                // The cast depends on GetData storing the row list under "DadosRota".
                foreach (var obj in (List<SetoresRotasTrechosFirebird>)view.dados["DadosRota"])
                {
                    string coleta = string.Empty;

                    if (obj.tipo == null || obj.tipo.Trim().ToUpper().Equals("DS"))
                    {
                        coleta = "Coleta";
                    }
                    else if (obj.tipo.Trim().ToUpper().Equals("DN"))
                    {
                        coleta = "Deslocamento";
                    }
                    else
                    {
                        coleta = "Coleta Manual";
                    }

                    // Field values are inserted into the HTML as they are, without encoding. Rua
                    // already carries any geocoded street written back in GetData.
                    content.Append($@"     <tr>
			                            <td align='Center'>{obj.Sequencia}</td>
			                            <td align='Left'>{obj.Rua}</td>
			                            <td align='Left'>{obj.Transversal_Inicio}</td>
			                            <td align='Left'>{obj.Transversal_Fim}</td>
			                            <td align='Center'>{obj.distancia}m</td>
			                            <td align='Left'>{obj.Instrucao}</td>
			                            <td align='Center'>{coleta}</td>
                                    </tr>");
                }

                // Closes the table and the wrapper div opened for this page before the block is
                // added.
                content.Append($@"     </tbody>
                            </table>
                          </div>");

                listHtml.Add(new HtmlString(content.ToString()));
            }

            // Settings are applied before GeneratePdf, and GetUrlPath is read afterwards to return
            // the generated file's location.
            PDF pdf = new PDF(listHtml);
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("RotasPlanejadas");
            pdf.setHeader("Rotas Planejadas");
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }
    }
}
