/*
 * Builds a "Relatório Operacional Sintético": it loads realized-sector records and active-sector
 * records from two repositories, each filtered by a specification built from the same IFiltro
 * fields. It groups them by operation and then by macro sector into an HTML grid of counts, and
 * returns that grid inside a view model. GetFilter describes which filters the report offers, with
 * SQL that lists the options for each. GeneratePDF renders the GetData grid to a landscape PDF and
 * returns its path. GetData dereferences both repositories and the filter, so only the
 * three-argument constructor leaves the object ready for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Holds no state beyond the three injected fields; every public method reads _filtro, and
    /// GetData also needs both repositories.
    /// </summary>
    public class OperacionalSintetico : Services
    {
        /// <summary>
        /// Source of realized-sector rows; their operation descriptions drive the per-operation
        /// header rows and vehicle counts in GetData.
        /// </summary>
        private IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Source of active-sector rows, each linked to a realized sector through
        /// SetoresRealizados; the macro-sector rows and their two counts come from here.
        /// </summary>
        private IRepository<SetoresAtivos> setoresAtivos = null;
        /// <summary>
        /// Shared by getEspecifications, getEspecificationsAtivos and GetFilter; each of them calls
        /// it without a null check.
        /// </summary>
        private IFiltro _filtro = null;

        /// <summary>
        /// Leaves all three fields null, so GetData, GetFilter and GeneratePDF would throw on this
        /// instance.
        /// </summary>
        public OperacionalSintetico()
        { }

        /// <summary>
        /// Sets only the filter, which is enough for GetFilter; GetData still needs both
        /// repositories.
        /// </summary>
        public OperacionalSintetico(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public OperacionalSintetico(IRepository<SetoresRealizados> repo, IRepository<SetoresAtivos> repoSetoresAtivos, IFiltro filtro)
        {
            this.repositorio = repo;
            this.setoresAtivos = repoSetoresAtivos;
            this._filtro = filtro;
        }

        /// <summary>
        /// Writes one header row per distinct operation among the realized rows. Under it go a
        /// title row, one row per non-null macro sector found among the active rows for that
        /// operation, and an empty spacer row. The title, macro-sector and spacer rows appear only
        /// when that operation has at least one active macro sector.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            // OrderBy is deferred, so each later Select or Where over setoresRealizados sorts and
            // scans Find's result again.
            var setoresRealizados = this.repositorio.Find(getEspecifications()).OrderBy(x => x.Operacoes.descricao).ThenBy(x => x.Setores.macro_setor);
            // Enumerated many times inside the loop below, once per Where, Distinct or Count.
            var setoresResult = this.setoresAtivos.Find(getEspecificationsAtivos());
            Grid.Grid grid = new Grid.Grid { CssClass = "tablePersonalBorda" };
            grid.addAttributes("width", "100%");
            // Operations that have active rows but no realized rows never get a section, because
            // the loop runs over realized data only.
            foreach (var operacao in setoresRealizados.Select(x => x.Operacoes.descricao).Distinct().ToList())
            {
                GridRow rowOpereacao = new GridRow { CssClass = "trPersonalCinza trPersonalBorda1" };
                // Shading restarts as unshaded for every operation, so each section's first row
                // gets the same class whatever the previous section ended with.
                var rowCinza = "";
                // Counts realized rows, not distinct vehicles; for example, three realized rows
                // with operation "X" give "Operação: X - 3 Veículos por operação".
                int countOrdensServicos = setoresRealizados.Where(x => x.Operacoes.descricao.Equals(operacao)).Count();
                rowOpereacao.AddCell(new GridTd { InnerHtml = "Operação: " + operacao + " - " + countOrdensServicos + " Veículos por operação", ColSpan = 5, CssClass = "tdDestaque" });
                grid.addRow(rowOpereacao);
                // Can yield null when a linked sector has no macro_setor; such entries are
                // filtered out at the null check below.
                var macroSetoresAtivos = setoresResult.Where(x => x.SetoresRealizados.Operacoes.descricao.Equals(operacao)).Select(x => x.SetoresRealizados.Setores.macro_setor).Distinct();
                if (macroSetoresAtivos.Count() > 0)
                {
                    GridRow rowTitle = new GridRow { CssClass = "trPersonalCinza trPersonalBorda1" };
                    // Replaces the initializer's class with rowCinza, which is still empty here,
                    // so the title row is never shaded.
                    rowTitle.CssClass = rowCinza;
                    rowTitle.AddCell(new GridTd { InnerHtml = "", CssClass = "tdEmpty" });
                    rowTitle.AddCell(new GridTd { InnerHtml = "Macro Setor", CssClass = "tdDestaque" });
                    rowTitle.AddCell(new GridTd { InnerHtml = "Setores Ativos", CssClass = "tdDestaque", Align = "center" });
                    rowTitle.AddCell(new GridTd { InnerHtml = "Veículos em Operação", CssClass = "tdDestaque", Align = "center" });
                    grid.addRow(rowTitle);
                    // Flips rowCinza so the first data row is shaded and rows alternate from
                    // there: title unshaded, then shaded, unshaded, shaded.
                    rowCinza = string.IsNullOrEmpty(rowCinza) ? "trPersonalCinza" : "";
                    foreach (var macroSetor in macroSetoresAtivos.ToList())
                    {
                        // A null macro sector writes no row and does not flip the shading, so the
                        // alternation stays unbroken.
                        if (macroSetor != null)
                        {
                            // Counts distinct codigosetor values among active rows for this
                            // operation and macro sector whose codigosetor_realizado equals their
                            // realized sector's codigo. For example, matching rows with
                            // codigosetor A, A and B count as 2.
                            var qtdSetoresAtivos = setoresResult.Where(x => x.SetoresRealizados.Operacoes.descricao.Equals(operacao) && x.SetoresRealizados.Setores.macro_setor.Equals(macroSetor) && x.codigosetor_realizado.Equals(x.SetoresRealizados.codigo)).GroupBy(x => x.codigosetor).Count();
                            // Counts every active row for the same operation and macro sector,
                            // with no codigo match and no grouping. For the A, A, B example this
                            // gives 3, shown as vehicles in operation.
                            var qtdOS = setoresResult.Where(x => x.SetoresRealizados.Operacoes.descricao.Equals(operacao) && x.SetoresRealizados.Setores.macro_setor.Equals(macroSetor)).Count();
                            GridRow rowData = new GridRow();
                            rowData.CssClass = rowCinza;
                            rowData.AddCell(new GridTd { InnerHtml = "", CssClass = "tdEmpty" });
                            rowData.AddCell(new GridTd { InnerHtml = macroSetor, CssClass = "tdEmptyLf" });
                            rowData.AddCell(new GridTd { InnerHtml = qtdSetoresAtivos.ToString(), Align = "center" });
                            rowData.AddCell(new GridTd { InnerHtml = qtdOS.ToString(), Align = "center" });
                            grid.addRow(rowData);
                            rowCinza = string.IsNullOrEmpty(rowCinza) ? "trPersonalCinza" : "";
                        }
                    }
                    // Closes the operation's block with a spacer row, built with the argument 4.
                    grid.addEmptyRow(4);
                    rowCinza = string.IsNullOrEmpty(rowCinza) ? "trPersonalCinza" : "";
                }
            }
            // The collection initializer calls Add on the view model's existing dados, so
            // BaseViewModel must have created it; the view reads the report title from key
            // "Titulo".
            return new BaseViewModel(grid) { dados = { { "Titulo", "Relatório Operacional Sintético" } } };
        }

        /// <summary>
        /// Starts from the "codigo setor not null" base and ANDs one condition for each filter
        /// field that has a value. A field whose type string matches none of the branches adds
        /// nothing, so that field is simply not filtered.
        /// </summary>
        private IEspecificacao<SetoresRealizados> getEspecifications()
        {
            IEspecificacao<SetoresRealizados> retorno = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string tipoRetorno = _filtro.PegarTipoFiltro("empresas");
                string valor = _filtro.PegarValorCampo("empresas");
                // Only the "lista" type is honored for companies; an empty JSON list adds no
                // condition, so all companies stay in.
                if (tipoRetorno.Equals("lista"))
                {
                    // The value must be a JSON array whose entries convert to int, or
                    // deserialization throws; GetFilter instead reads the same value as strings
                    // and drops the non-numeric ones.
                    List<int> listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (listaEmpresas.Count > 0)
                    {
                        retorno = retorno.And(EspecificacaoSetoresRealizados.ListaEmpresas(listaEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string tipoRetorno = _filtro.PegarTipoFiltro("data");
                string valor = _filtro.PegarValorCampo("data");
                if (tipoRetorno.Equals("igual"))
                {
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException on text it cannot read.
                    retorno = retorno.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(valor)));
                }
                else if (tipoRetorno.Equals("entre"))
                {
                    // "entre" is the only date type that uses the second value; both ends go
                    // through Convert.ToDateTime.
                    var valor2 = _filtro.PegarValor2Campo("data");
                    retorno = retorno.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipoRetorno.Equals("hoje"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.DataHoje());
                }
                else if (tipoRetorno.Equals("ontem"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.DataOntem());
                }
                else if (tipoRetorno.Equals("semana"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.DataSemana());
                }
                else if (tipoRetorno.Equals("mes"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.DataMes());
                }
                else if (tipoRetorno.Equals("ano"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.DataAno());
                }
                else if (tipoRetorno.Equals("ultimos"))
                {
                    // For "ultimos" the main value is an integer count handed to DataUltimos; text
                    // that is not an integer makes Convert.ToInt32 throw.
                    retorno = retorno.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string tipoRetorno = _filtro.PegarTipoFiltro("operacao");
                string valor = _filtro.PegarValorCampo("operacao");
                if (tipoRetorno.Equals("igual"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.OperacaoIgual(valor));
                }
                else if (tipoRetorno.Equals("diferente"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.OperacaoDiferente(valor));
                }
                else if (tipoRetorno.Equals("contem"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.ContemOperacao(valor));
                }
                else if (tipoRetorno.Equals("lista") || tipoRetorno.Equals("selecionar"))
                {
                    // The split does not trim, so "A, B" gives "A" and " B", and the second will
                    // only match a value that starts with a space.
                    List<string> listaOperacao = valor.Split(',').ToList();
                    retorno = retorno.And(EspecificacaoSetoresRealizados.ListaOperacoes(listaOperacao));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoRetorno = _filtro.PegarTipoFiltro("macro_setor");
                string valor = _filtro.PegarValorCampo("macro_setor");
                if (tipoRetorno.Equals("igual"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.MacroSetorIgual(valor));
                }
                else if (tipoRetorno.Equals("diferente"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(valor));
                }
                else if (tipoRetorno.Equals("contem"))
                {
                    retorno = retorno.And(EspecificacaoSetoresRealizados.ContemMacroSetor(valor));
                }
                else if (tipoRetorno.Equals("lista") || tipoRetorno.Equals("selecionar"))
                {
                    // Same comma split as for operations, with the same untrimmed entries.
                    List<string> listaMacroSetores = valor.Split(',').ToList();
                    retorno = retorno.And(EspecificacaoSetoresRealizados.ListaMacroSetores(listaMacroSetores));
                }
            }

            return retorno;
        }

        /// <summary>
        /// Repeats getEspecifications field for field, but builds SetoresAtivos conditions from
        /// EspecificacaoOperacionalSintetico. GetData takes header counts from realized rows and
        /// macro-sector counts from active rows, so a filter added to only one builder would make
        /// the two sets of counts disagree.
        /// </summary>
        private IEspecificacao<SetoresAtivos> getEspecificationsAtivos()
        {
            IEspecificacao<SetoresAtivos> retorno = EspecificacaoOperacionalSintetico.CodigoSetorNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                string tipoRetorno = _filtro.PegarTipoFiltro("empresas");
                string valor = _filtro.PegarValorCampo("empresas");
                if (tipoRetorno.Equals("lista"))
                {
                    // Same JSON-to-int conversion as in getEspecifications; entries that cannot
                    // convert make it throw.
                    List<int> listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (listaEmpresas.Count > 0)
                    {
                        retorno = retorno.And(EspecificacaoOperacionalSintetico.ListaEmpresas(listaEmpresas));
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string tipoRetorno = _filtro.PegarTipoFiltro("data");
                string valor = _filtro.PegarValorCampo("data");
                if (tipoRetorno.Equals("igual"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.DataIgual(Convert.ToDateTime(valor)));
                }
                else if (tipoRetorno.Equals("entre"))
                {
                    var valor2 = _filtro.PegarValor2Campo("data");
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipoRetorno.Equals("hoje"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.DataHoje());
                }
                else if (tipoRetorno.Equals("ontem"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.DataOntem());
                }
                else if (tipoRetorno.Equals("semana"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.DataSemana());
                }
                else if (tipoRetorno.Equals("mes"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.DataMes());
                }
                else if (tipoRetorno.Equals("ano"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.DataAno());
                }
                else if (tipoRetorno.Equals("ultimos"))
                {
                    // As with the realized rows, "ultimos" takes its integer count from the main
                    // value.
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.DataUltimos(Convert.ToInt32(valor)));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string tipoRetorno = _filtro.PegarTipoFiltro("operacao");
                string valor = _filtro.PegarValorCampo("operacao");
                if (tipoRetorno.Equals("igual"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.OperacaoIgual(valor));
                }
                else if (tipoRetorno.Equals("diferente"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.OperacaoDiferente(valor));
                }
                else if (tipoRetorno.Equals("contem"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.ContemOperacao(valor));
                }
                else if (tipoRetorno.Equals("lista") || tipoRetorno.Equals("selecionar"))
                {
                    // Comma split with no trimming, as in the realized builder.
                    List<string> listaOperacao = valor.Split(',').ToList();
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.ListaOperacoes(listaOperacao));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoRetorno = _filtro.PegarTipoFiltro("macro_setor");
                string valor = _filtro.PegarValorCampo("macro_setor");
                if (tipoRetorno.Equals("igual"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.MacroSetorIgual(valor));
                }
                else if (tipoRetorno.Equals("diferente"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.MacroSetorDiferente(valor));
                }
                else if (tipoRetorno.Equals("contem"))
                {
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.ContemMacroSetor(valor));
                }
                else if (tipoRetorno.Equals("lista") || tipoRetorno.Equals("selecionar"))
                {
                    List<string> listaMacroSetores = valor.Split(',').ToList();
                    retorno = retorno.And(EspecificacaoOperacionalSintetico.ListaMacroSetores(listaMacroSetores));
                }
            }

            return retorno;
        }

        /// <summary>
        /// Lists three filters: operation and macro sector as text with SQL that fetches their
        /// distinct options, and data as a date with no option query. The selected companies narrow
        /// both option queries.
        /// </summary>
        public JsonResult GetFilter()
        {
            FiltroJson retorno = new FiltroJson();
            string filtroEmpresa = string.Empty;
            if (_filtro.CampoContemValor("empresas"))
            {
                // Read as strings here, unlike the int lists in the specification builders, so
                // that bad entries can be dropped instead of throwing.
                List<string> listaEmpresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                // Keeps entries that int.TryParse accepts, with surrounding whitespace or a sign
                // allowed, and joins them as written. For example, ["1","x","3"] becomes " and
                // CODIGOEMPRESA in (1,3)".
                listaEmpresas = listaEmpresas.Where(e => { int codigo; return int.TryParse(e, out codigo); }).ToList();
                if (listaEmpresas.Count > 0)
                {
                    // Starts with a space and "and" because it is appended straight after an
                    // existing WHERE condition.
                    filtroEmpresa = " and CODIGOEMPRESA in (" + string.Join(",", listaEmpresas) + ")";
                }
            }
            // The same company clause goes onto both the operacoes and setores queries, so both
            // reference a CODIGOEMPRESA column; APAGADO = 'F' limits the options to rows with that
            // flag.
            retorno.AddFiltro(new FiltroDisponivel { CAMPO = "operacao", NOMEAMIGAVEL = "Operação", TIPO = "texto", FILTRAR = "SELECT DISTINCT DESCRICAO FROM operacoes WHERE APAGADO = 'F'" + filtroEmpresa });
            retorno.AddFiltro(new FiltroDisponivel { CAMPO = "macro_setor", NOMEAMIGAVEL = "Macro Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + filtroEmpresa });
            // Has no FILTRAR query, so its values come from the date types handled in the
            // builders, such as "hoje", "entre" and "ultimos".
            retorno.AddFiltro(new FiltroDisponivel { CAMPO = "data", NOMEAMIGAVEL = "Data", TIPO = "data" });

            return retorno.GetJson();
        }

        /// <summary>
        /// Builds the same grid as the screen view through GetData and casts the result to
        /// IBaseViewModel to get its HTML. It then sets the file name, header, CSS and orientation,
        /// generates the file and returns its URL path.
        /// </summary>
        public string GeneratePDF()
        {
            var viewModel = (IBaseViewModel)GetData(true);
            PDF geraPDF = new PDF(new List<IHtmlString>() { viewModel.getGridHtml() });
            geraPDF.setFileName("Relatório Operacional Sintético");
            geraPDF.setHeader("Relatório Operacional Sintético");
            // Defines the styles for the grid's CSS classes so the PDF output is styled, including
            // row shading, border collapse and an 8px font.
            geraPDF.AddCss(@"td {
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
            geraPDF.setOrientation("landscape");
            geraPDF.GeneratePdf();
            // Read after GeneratePdf, so the path refers to the file just produced.
            return geraPDF.GetUrlPath();
        }
    }
}
