/*
 * Builds the operational summary report by turning the values held in the IFiltro into
 * specifications for two repositories, realized sectors and active sectors, then grouping their
 * rows by operation and macro sector into an HTML grid. GetData writes, for each operation, a
 * title row counted from realized rows, followed by a header and one row per macro sector whose
 * counts come from active rows. GeneratePDF renders that same grid as a landscape PDF. GetFilter
 * describes the filters the screen can offer, with option queries narrowed by the selected
 * companies.
 */
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components;
using Newtonsoft.Json;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Contexto.Models;
using System.Web.Mvc;
namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class OperacionalSinteticoService : Interfaces.Services
    {
        /// <summary>
        /// Realized-sector rows: these decide which operation blocks appear and give the vehicle
        /// count in each operation's title row.
        /// </summary>
        private IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Active-sector rows: these decide which macro-sector rows appear under an operation and
        /// supply both numeric columns.
        /// </summary>
        private IRepository<SetoresAtivos> setoresAtivos;
        /// <summary>
        /// Filter state shared by both specification builders and GetFilter, read by field name:
        /// "empresas", "data", "operacao" and "macro_setor".
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Leaves every field null, so any member that reads the filter or the repositories ends in
        /// a NullReferenceException.
        /// </summary>
        public OperacionalSinteticoService()
        {

        }
        /// <summary>
        /// Sets only the filter, which is enough for GetFilter; GetData and GeneratePDF would still
        /// reach the null repositories.
        /// </summary>
        public OperacionalSinteticoService(IFiltro filtro)
        {
            this._filtro = filtro;
        }

        /// <summary>
        /// The only constructor that gives GetData and GeneratePDF everything they read.
        /// </summary>
        public OperacionalSinteticoService(IRepository<SetoresRealizados> repo, IRepository<SetoresAtivos> repoSetoresAtivos, IFiltro filtro)
        {
            this.repositorio = repo;
            this.setoresAtivos = repoSetoresAtivos;
            this._filtro = filtro;
        }

        public IViewModel GetData(bool export = false) {

            IBaseViewModel model;
            // Realized rows that match the filter, ordered by operation description and then macro
            // sector, so the operation blocks below follow that ordering.
            var data = repositorio.Find(this.getEspecifications()).OrderBy(x => x.Operacoes.descricao).ThenBy(x=>x.Setores.macro_setor);
            // Active rows filtered by the parallel specification, so both sources are narrowed by
            // the same screen filters.
            var dataAtivos = setoresAtivos.Find(this.getEspecificationsAtivos());
            Grid.Grid grid = new Grid.Grid();
            // The tablePersonalBorda and trPersonalCinza classes used here are also defined in the
            // CSS that GeneratePDF adds, so the PDF keeps the borders and shading.
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");

            

            // One block per distinct operation in the realized rows; an operation that appears
            // only in active rows gets no block.
            var operacoes = data.Select(x => x.Operacoes.descricao).Distinct();
            foreach (var operacao in operacoes.ToList())
            {
                var rowFlotista = new GridRow() { CssClass = "trPersonalCinza trPersonalBorda1" };
                // Shading is reset for each operation, so every block starts its alternation the
                // same way.
                var color = "";
                // Counts realized rows, not distinct vehicles: three rows for operation "X" give
                // the title "Operação: X - 3 Veículos por operação".
                int vlrSetoresOperacao = data.Where(x => x.Operacoes.descricao.Equals(operacao)).Count();
                // ColSpan 5 stretches the title across the table, whose other rows carry four
                // cells.
                rowFlotista.AddCell(new GridTd() { InnerHtml = "Operação: " + operacao + " - " + vlrSetoresOperacao + " Veículos por operação", ColSpan = 5, CssClass="tdDestaque"});
                grid.addRow(rowFlotista);

                // Macro sectors are taken from the active rows of this operation, reached through
                // each row's SetoresRealizados navigation.
                var macroSetores = dataAtivos.Where(x => x.SetoresRealizados.Operacoes.descricao.Equals(operacao)).Select(x => x.SetoresRealizados.Setores.macro_setor).Distinct(); //agrupa os macro setores

                // An operation with no active macro sector shows only its title row, without a
                // column header or the trailing empty row.
                if (macroSetores.Count() > 0)
                {
                    var rowFotistaResponsavel = new GridRow() { CssClass = "trPersonalCinza trPersonalBorda1" };
                    rowFotistaResponsavel.CssClass = color;
                    rowFotistaResponsavel.AddCell(new GridTd() { InnerHtml = "", CssClass = "tdEmpty" });
                    rowFotistaResponsavel.AddCell(new GridTd() { InnerHtml = "Macro Setor", CssClass = "tdDestaque" });
                    rowFotistaResponsavel.AddCell(new GridTd() { InnerHtml = "Setores Ativos", CssClass = "tdDestaque", Align = "center" });
                    rowFotistaResponsavel.AddCell(new GridTd() { InnerHtml = "Veículos em Operação", CssClass = "tdDestaque", Align = "center" });
                    grid.addRow(rowFotistaResponsavel);

                    // After the header the shade flips to gray, so the first macro-sector row is
                    // shaded, the second plain, the third shaded, and so on.
                    color = string.IsNullOrEmpty(color) ? "trPersonalCinza" : string.Empty;

                    foreach (var macroSetor in macroSetores.ToList())
                    {
                        // Distinct can return a null macro sector, and such a group is skipped
                        // instead of written as a row.
                        if (macroSetor != null)
                        {
                            // Counts distinct codigosetor values among active rows whose
                            // codigosetor_realizado equals their realized row's codigo; rows with
                            // codigosetor 10, 10 and 12 give 2.
                            int setoresAtOp = dataAtivos.Where(x=> x.SetoresRealizados.Operacoes.descricao.Equals(operacao) && x.SetoresRealizados.Setores.macro_setor.Equals(macroSetor) && x.codigosetor_realizado.Equals(x.SetoresRealizados.codigo)).GroupBy(x => x.codigosetor).Count();
                            // Counts every active row for the operation and macro sector, with no
                            // code match and no grouping, so the same three rows give 3.
                            int osAtOp = dataAtivos.Where(x => x.SetoresRealizados.Operacoes.descricao.Equals(operacao) && x.SetoresRealizados.Setores.macro_setor.Equals(macroSetor)).Count();
                            var row = new GridRow();
                            row.CssClass = color;
                            row.AddCell(new GridTd() { InnerHtml = "", CssClass = "tdEmpty" });
                            row.AddCell(new GridTd() { InnerHtml = macroSetor, CssClass = "tdEmptyLf" });
                            row.AddCell(new GridTd() { InnerHtml = setoresAtOp.ToString(), Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = osAtOp.ToString(), Align = "center" });

                            grid.addRow(row);
                            // Flips the shade after each written row, which produces the
                            // alternating stripes.
                            color = string.IsNullOrEmpty(color) ? "trPersonalCinza" : string.Empty;
                        }
                    }
                    // Adds an empty row after each operation's macro-sector list to separate it
                    // from the next operation block.
                    grid.addEmptyRow(4);
                    color = string.IsNullOrEmpty(color) ? "trPersonalCinza" : string.Empty;
                }
            }



            // Wraps the finished grid and adds the report title under the "Titulo" key, where the
            // view reads it.
            model = new BaseViewModel(grid);
            model.dados.Add("Titulo","Relatório Operacional Sintético");
            return model;
        }

        /// <summary>
        /// Starts from a non-null sector-code rule and adds one clause with And for each filter
        /// field that holds a value; a field whose filter type matches no branch adds nothing.
        /// </summary>
        private IEspecificacao<SetoresRealizados> getEspecifications()
        {
            

            IEspecificacao<SetoresRealizados> spec = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                // Only the "lista" type is handled for companies; the value is a JSON array of
                // integers.
                string tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                string valor = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    // An empty array such as "[]" adds no company clause, so every company stays
                    // included.
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (lista.Count > 0)
                        spec = spec.And(EspecificacaoSetoresRealizados.ListaEmpresas(lista));
                }
            }
            if (_filtro.CampoContemValor("data"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data");
                string valor = _filtro.PegarValorCampo("data");
                // For "igual", "entre" and "ultimos" the text is parsed with Convert, which throws
                // FormatException on text it cannot read; the remaining types need no value.
                if (tipoFiltro.Equals("igual"))
                    spec = spec.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(valor)));
                else if (tipoFiltro.Equals("entre"))
                {
                    // "entre" reads its upper bound from the field's second value, which is passed
                    // as the second date.
                    string valor2 = _filtro.PegarValor2Campo("data");
                    spec = spec.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                    spec = spec.And(EspecificacaoSetoresRealizados.DataHoje());
                else if (tipoFiltro.Equals("ontem"))
                    spec = spec.And(EspecificacaoSetoresRealizados.DataOntem());
                else if (tipoFiltro.Equals("semana"))
                    spec = spec.And(EspecificacaoSetoresRealizados.DataSemana());
                else if (tipoFiltro.Equals("mes"))
                    spec = spec.And(EspecificacaoSetoresRealizados.DataMes());
                else if (tipoFiltro.Equals("ano"))
                    spec = spec.And(EspecificacaoSetoresRealizados.DataAno());
                else if (tipoFiltro.Equals("ultimos"))
                    spec = spec.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(valor)));
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("operacao");
                string valor = _filtro.PegarValorCampo("operacao");

                if (tipoFiltro.Equals("igual"))
                    spec = spec.And(EspecificacaoSetoresRealizados.OperacaoIgual(valor));
                else if (tipoFiltro.Equals("diferente"))
                    spec = spec.And(EspecificacaoSetoresRealizados.OperacaoDiferente(valor));
                else if (tipoFiltro.Equals("contem"))
                    spec = spec.And(EspecificacaoSetoresRealizados.ContemOperacao(valor));
                else if (tipoFiltro.Equals("lista") || tipoFiltro.Equals("selecionar"))
                {
                    // Splits on commas without trimming, so "A, B" yields "A" and " B", and only
                    // exact matches of each piece apply.
                    var op = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoSetoresRealizados.ListaOperacoes(op));
                }
            }
            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                string valor = _filtro.PegarValorCampo("macro_setor");

                if (tipoFiltro.Equals("igual"))
                    spec = spec.And(EspecificacaoSetoresRealizados.MacroSetorIgual(valor));
                else if (tipoFiltro.Equals("diferente"))
                    spec = spec.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(valor));
                else if (tipoFiltro.Equals("contem"))
                    spec = spec.And(EspecificacaoSetoresRealizados.ContemMacroSetor(valor));
                else if (tipoFiltro.Equals("lista") || tipoFiltro.Equals("selecionar"))
                {
                    // Same comma split for macro sectors, with the same spacing rule.
                    var ano = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoSetoresRealizados.ListaMacroSetores(ano));
                }
            }
            return spec;
        }




        /// <summary>
        /// Repeats the realized-row rules with the active-row specifications, field for field and
        /// type for type. A field or type added to one builder and not the other leaves the grid's
        /// title counts and macro-sector counts filtered differently.
        /// </summary>
        private IEspecificacao<SetoresAtivos> getEspecificationsAtivos()
        {
            IEspecificacao<SetoresAtivos> spec = EspecificacaoOperacionalSintetico.CodigoSetorNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                string valor = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (lista.Count > 0)
                        spec = spec.And(EspecificacaoOperacionalSintetico.ListaEmpresas(lista));
                }
            }
            if (_filtro.CampoContemValor("data"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data");
                string valor = _filtro.PegarValorCampo("data");
                if (tipoFiltro.Equals("igual"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.DataIgual(Convert.ToDateTime(valor)));
                else if (tipoFiltro.Equals("entre"))
                {
                    string valor2 = _filtro.PegarValor2Campo("data");
                    spec = spec.And(EspecificacaoOperacionalSintetico.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.DataHoje());
                else if (tipoFiltro.Equals("ontem"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.DataOntem());
                else if (tipoFiltro.Equals("semana"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.DataSemana());
                else if (tipoFiltro.Equals("mes"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.DataMes());
                else if (tipoFiltro.Equals("ano"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.DataAno());
                else if (tipoFiltro.Equals("ultimos"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.DataUltimos(Convert.ToInt32(valor)));
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("operacao");
                string valor = _filtro.PegarValorCampo("operacao");

                if (tipoFiltro.Equals("igual"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.OperacaoIgual(valor));
                else if (tipoFiltro.Equals("diferente"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.OperacaoDiferente(valor));
                else if (tipoFiltro.Equals("contem"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.ContemOperacao(valor));
                else if (tipoFiltro.Equals("lista") || tipoFiltro.Equals("selecionar"))
                {
                    var op = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoOperacionalSintetico.ListaOperacoes(op));
                }
            }
            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                string valor = _filtro.PegarValorCampo("macro_setor");

                if (tipoFiltro.Equals("igual"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.MacroSetorIgual(valor));
                else if (tipoFiltro.Equals("diferente"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.MacroSetorDiferente(valor));
                else if (tipoFiltro.Equals("contem"))
                    spec = spec.And(EspecificacaoOperacionalSintetico.ContemMacroSetor(valor));
                else if (tipoFiltro.Equals("lista") || tipoFiltro.Equals("selecionar"))
                {
                    var ano = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoOperacionalSintetico.ListaMacroSetores(ano));
                }
            }
            return spec;
        }
        /// <summary>
        /// Lists the filters the screen may show. Operation and macro sector carry SQL that fills
        /// their option lists, and date carries none.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtroJson = new FiltroJson();

            var and = string.Empty;
            // Unlike the specification builders, this reads the company value without checking its
            // filter type and still expects a JSON integer array.
            if (_filtro.CampoContemValor("empresas"))
            {
                var empresas = JsonConvert.DeserializeObject<List<int>>(_filtro.PegarValorCampo("empresas"));

                if (empresas.Count > 0)
                {
                    // The ids are joined into an IN clause, so [3,7] gives " and CODIGOEMPRESA in
                    // (3,7)"; with no ids the suffix stays empty.
                    and = " and CODIGOEMPRESA in (" + string.Join(",", empresas) + ")";
                }
            }
            // The same company suffix is added to both option queries, so the choices offered
            // match the selected companies.
            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "operacao",
                NOMEAMIGAVEL = "Operação",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT DESCRICAO FROM operacoes WHERE APAGADO = 'F'" + and
            });
            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + and
            });
            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data"
            });
            return filtroJson.GetJson();
        }
        /// <summary>
        /// Excel export is not provided for this report, and callers get NotSupportedException.
        /// </summary>
        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        public string GeneratePDF()
        {
            string url = string.Empty;
            // GetData always returns a BaseViewModel, which is what makes the cast to
            // IBaseViewModel hold; the argument true is only passed through.
            var model = (IBaseViewModel)this.GetData(true);
            List<IHtmlString> htmls = new List<IHtmlString>();
            // Only the grid HTML goes into the PDF, so the "Titulo" entry in the model is not
            // used; the title is passed again as file name and header.
            htmls.Add(model.getGridHtml());
            PDF pdf = new PDF(htmls);
            pdf.setFileName("Relatório Operacional Sintético");
            pdf.setHeader("Relatório Operacional Sintético");
            // This CSS restates the grid classes for the PDF, with an 8px font and 20px rows so
            // wide tables fit on the page.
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
                            font-size:8px;
                        }

                        .tdData {
                            width: 79px;
                        }

                        .tablePersonalBorda tr {
                            height:20px;
                        }");
            // Landscape orientation gives the full-width table more horizontal space.
            pdf.setOrientation("landscape");
            pdf.GeneratePdf();
            // The path is read only after GeneratePdf has run, and it is what the caller receives.
            url = pdf.GetUrlPath();
            return url;
        }

        /// <summary>
        /// This report has no width setting, so the call throws NotSupportedException.
        /// </summary>
        public void setTotalWidth(int width)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No detail view exists for this report; callers get NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This report has no chart to identify, so the call throws NotSupportedException.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }
    }
}
