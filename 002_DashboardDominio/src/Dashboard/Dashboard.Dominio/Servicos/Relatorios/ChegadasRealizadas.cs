/*
 * Builds the "Chegadas Realizadas" report from LinhasTerminaisOriginais records, with one filter
 * specification, assembled from the injected IFiltro, driving both the report rows and the
 * dropdown lists. GetData loads the matching records and renders them as a six-column HTML grid
 * with alternating row styles. GenerateExcel and GeneratePDF both call GetData(true), pass the
 * resulting view model to the Excel or PDF builder and return the generated file's URL path.
 * GetParams, LoadTerminais and LoadLinhas project the same filtered records into SelectListItem
 * lists. The filter is read again on every query, so each call reflects the values it holds at
 * that moment.
 */
namespace Dashboard.Dominio.Servicos.Relatorios
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Dashboard.Dominio.Components;
    using Dashboard.Dominio.Components.Grid;
    using Dashboard.Dominio.Components.Grid.Interfaces;
    using Dashboard.Dominio.Interfaces;
    using Dashboard.Dominio.Specifications.Relatorios;
    using Dashboard.Dominio.ViewModel;
    using Dashboard.Contexto.Models;
    using System.Web.Mvc;
    using System.Linq;
    using Newtonsoft.Json;

    public class ChegadasRealizadas : Services
    {
        public int? page { get; set; }
        IRepository<LinhasTabelasOriginais> linhasTabelasOriginais;
        IRepository<LinhasTerminaisOriginais> linhasTerminaisOriginais;
        IFiltro _filtro;

        public ChegadasRealizadas(IRepository<LinhasTabelasOriginais> LinhasTabelasOriginais,
                                    IRepository<LinhasTerminaisOriginais> LinhasTerminaisOriginais,
                                    IFiltro filtro)
        {
            linhasTabelasOriginais          = LinhasTabelasOriginais;
            linhasTerminaisOriginais        = LinhasTerminaisOriginais;
            _filtro                         = filtro;
        }

        /// <summary>
        /// Accepts only the terminal-line repository and the filter; every query in this class goes
        /// through those two.
        /// </summary>
        public ChegadasRealizadas(
            IRepository<LinhasTerminaisOriginais> LinhasTerminaisOriginais,
            IFiltro filtro)
        {
            linhasTerminaisOriginais = LinhasTerminaisOriginais;
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            // ToList runs the query once, so the grid below is built from an in-memory list and an
            // empty result still yields a grid with only the header.
            List<LinhasTerminaisOriginais> listaDados = linhasTerminaisOriginais.Find(this.getEspecificationsLinhasTerminaisOriginais()).ToList();

            Grid.Grid grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.addHeader(new List<string>()
            {
                "Terminal",
                "Linha",
                "Veículo",
                "Chegada Prevista",
                "Chegada Realizada",
                "Saída Realizada"
            });
            // Holds the extra CSS class for the next row; it toggles after each row, so rows 1, 3,
            // 5… get " trPersonalBorda1" and rows 2, 4, 6… get "trPersonalCinza trPersonalBorda1",
            // which the PDF stylesheet shades grey.
            string style = "";
            foreach (LinhasTerminaisOriginais item in listaDados)
            {
                IRow row = new GridRow();
                row.CssClass = style + " trPersonalBorda1";
                row.AddCell(new GridTd { Align = "center", InnerHtml = item.descricao_terminal });
                // Joins line id and description, e.g. "101" and "Centro" become "101 - Centro".
                row.AddCell(new GridTd { Align = "center", InnerHtml = item.identificador_linha + " - " + item.descricao_linha });
                // Reads Veiculos without a null check, so every record returned must have its
                // vehicle loaded.
                row.AddCell(new GridTd { Align = "center", InnerHtml = item.Veiculos.identificador });
                // A missing time is shown as "-"; otherwise the value's default ToString text is
                // used, which depends on the current culture.
                row.AddCell(new GridTd { Align = "center", InnerHtml = (item.hora_prevista_chegada == null) ? "-" : item.hora_prevista_chegada.ToString() });
                row.AddCell(new GridTd { Align = "center", InnerHtml = (item.hora_realizada_chegada == null) ? "-" : item.hora_realizada_chegada.ToString() });
                row.AddCell(new GridTd { Align = "center", InnerHtml = (item.hora_realizada_saida == null) ? "-" : item.hora_realizada_saida.ToString() });
                grid.addRow(row);
                style = String.IsNullOrEmpty(style) ? "trPersonalCinza" : String.Empty;
            }

            // Wraps the grid in the view model; the "Titulo" entry supplies the report title to
            // whatever renders the model.
            BaseViewModel viewModel = new BaseViewModel(grid);
            viewModel.dados.Add("Titulo", "Chegadas Realizadas");
            return viewModel;
        }

        public IViewModel GetParams()
        {
            BaseViewModel viewModel = new BaseViewModel();

            List<System.Web.Mvc.SelectListItem> ListSelectListItemTerminais = this.seachTermianls();
            if (ListSelectListItemTerminais.Count > 0)
                ListSelectListItemTerminais.Insert(0, new System.Web.Mvc.SelectListItem { Text = "TODOS", Value = "0" });
            else
                ListSelectListItemTerminais.Insert(0, new System.Web.Mvc.SelectListItem { Text = "Sem terminais cadastrados", Value = "nenhum" });
            viewModel.dados.Add("terminais", ListSelectListItemTerminais);

            // Unlike the terminal list, the line list is added as returned, with no leading entry.
            viewModel.dados.Add("linhas", this.seachLinhas());

            return viewModel;
        }

        private List<SelectListItem> seachTermianls()
        {
            // Maps each record to an option whose text is the terminal description and whose value
            // is the terminal identifier.
            Expression<Func<LinhasTerminaisOriginais, SelectListItem>> valueSelectProjectionTerminais =
                x => new SelectListItem
                {
                    Text = x.descricao_terminal,
                    Value = x.identificador_terminal
                };

            // Uses the same specification as the grid, so the options are limited by the current
            // filter values.
            return linhasTerminaisOriginais.Find<SelectListItem>(this.getEspecificationsLinhasTerminaisOriginais(), valueSelectProjectionTerminais).ToList();
        }

        private List<SelectListItem> seachLinhas()
        {
            // The text chains terminal and line, e.g. terminal "Norte", line "101" and description
            // "Centro" give "Norte => 101 - Centro"; the value is the line identifier alone.
            Expression<Func<LinhasTerminaisOriginais, SelectListItem>> valueSelectProjectionLinhas =
                x => new SelectListItem
                {
                    Text = x.descricao_terminal + " => " + x.identificador_linha + " - " + x.descricao_linha,
                    Value = x.identificador_linha
                };

            return linhasTerminaisOriginais.Find<SelectListItem>(this.getEspecificationsLinhasTerminaisOriginais(), valueSelectProjectionLinhas).ToList();
        }

        public string GenerateExcel()
        {
            IBaseViewModel viewModel            = (IBaseViewModel)this.GetData(true);
            // The Excel builder receives the filter as well as the view model, along with the file
            // name "ChegadasRealizadas" and a null JsonResult.
            Excel excel                         = new Excel(viewModel, "ChegadasRealizadas", "", true, _filtro, (JsonResult)null, true);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            IBaseViewModel viewModel            = (IBaseViewModel)this.GetData(true);
            List<System.Web.IHtmlString> list   = new List<System.Web.IHtmlString>();
            // Only the grid HTML goes into the PDF; the title comes from setHeader below rather
            // than from the view model's "Titulo" entry.
            System.Web.IHtmlString s            = viewModel.getGridHtml();
            list.Add(s);
            PDF pdf                             = new PDF(list);
            pdf.setFileName("Chegadas Realizadas");
            pdf.setHeader("Chegadas Realizadas");
            pdf.setOrientation("landscape");
            // The stylesheet targets the classes the grid uses: tablePersonalBorda collapses
            // borders and sets row height, and trPersonalCinza shades alternate rows.
            pdf.AddCss(@"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .GridTable{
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
                        
                        .rowTotal{
                            border-top: 1px solid black;
                            font-weight: bold;
                            font-size: 13px;
                        }

                        h1 {
                            margin-bottom: 10px;
                        }

                        thead tr {
                            border: 1px solid black;
                            background-color: #464949;
                            color: #ffffff;
                            font-size: 13px;
                            font-weight: bold;
                            text-align: center;
                        }

                        .tablePersonalBorda tr {
                            height:25px;
                        }");
            pdf.GeneratePdf();
            return pdf.GetUrlPath();

        }

        public Dictionary<string, List<SelectListItem>> LoadTerminais()
        {
            List<SelectListItem> ListSelectListItemTerminais = this.seachTermianls();
            if (ListSelectListItemTerminais.Count.Equals(0))
                ListSelectListItemTerminais.Add(new SelectListItem { Text = "Sem terminais cadastrados", Value = "nenhum" });
            return new Dictionary<string, List<SelectListItem>>() { { "terminais", ListSelectListItemTerminais } };
        }

        public Dictionary<string, List<SelectListItem>> LoadLinhas()
        {
            return new Dictionary<string, List<SelectListItem>>() { { "linhas", this.seachLinhas() } };
        }

        /// <summary>
        /// Starts from ContemVeiculo and ANDs one condition for each filter field that has a value,
        /// so with no filters set only that base condition applies.
        /// </summary>
        private IEspecificacao<LinhasTerminaisOriginais> getEspecificationsLinhasTerminaisOriginais()
        {
            IEspecificacao<LinhasTerminaisOriginais> spec = EspecificacaoLinhasTerminaisOriginais.ContemVeiculo();
            if (_filtro.CampoContemValor("empresas"))
            {
                string tipo = _filtro.PegarTipoFiltro("empresas");
                string valor = _filtro.PegarValorCampo("empresas");
                if (tipo.Equals("lista"))
                {
                    // The value is expected to be a JSON array of company ids, e.g. "[1,4]"; an
                    // empty array adds no condition.
                    List<int> listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (listaEmpresas.Count > 0)
                        spec = spec.And(EspecificacaoLinhasTerminaisOriginais.ListaEmpresas(listaEmpresas));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string tipo = _filtro.PegarTipoFiltro("data");
                // The date is converted before the type is checked, so a value Convert.ToDateTime
                // cannot parse throws even when the type is "hoje".
                DateTime data = Convert.ToDateTime(_filtro.PegarValorCampo("data"));
                // "hoje" ignores the parsed date, "igual" matches that one date, "entre" reads a
                // second date from PegarValor2Campo as the other bound, and any other type adds
                // nothing.
                if (tipo.Equals("hoje"))
                    spec = spec.And(EspecificacaoLinhasTerminaisOriginais.PrevistaChegadaHoje());
                else if (tipo.Equals("igual"))
                    spec = spec.And(EspecificacaoLinhasTerminaisOriginais.PrevistaChegadaIgual(data));
                else if (tipo.Equals("entre"))
                    spec = spec.And(EspecificacaoLinhasTerminaisOriginais.PrevistaChegadaEntre(data, Convert.ToDateTime(_filtro.PegarValor2Campo("data"))));
            }

            if (_filtro.CampoContemValor("terminal"))
            {
                string tipo = _filtro.PegarTipoFiltro("terminal");
                string valor1 = _filtro.PegarValorCampo("terminal");
                // Only the "igual" type is handled; any other terminal filter type leaves the
                // specification unchanged.
                if (tipo.Equals("igual"))
                    spec = spec.And(EspecificacaoLinhasTerminaisOriginais.TerminalIgual(valor1));
            }

            if (_filtro.CampoContemValor("linhas"))
            {
                string tipo = _filtro.PegarTipoFiltro("linhas");
                string valor1 = _filtro.PegarValorCampo("linhas");
                // Splits on commas without trimming, so "101,205" yields ["101","205"], while
                // "101, 205" yields "101" and " 205" with its leading space.
                if (tipo.Equals("lista"))
                    spec = spec.And(EspecificacaoLinhasTerminaisOriginais.ListaLinhas(valor1.Split(',').ToList()));
            }

            return spec;
        }
    }

}
