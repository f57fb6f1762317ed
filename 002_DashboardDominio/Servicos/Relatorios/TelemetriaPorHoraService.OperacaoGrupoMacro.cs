/*
 * Builds the operation dropdown for a report filter screen and assembles SQL WHERE fragments for
 * alarm and telemetry queries, all from the values held in the shared _filtro object.
 * LoadOperacaoGrupoMacro picks one of three operation queries by tipo, narrows each by the same
 * company list from _filtro, and returns the rows after a fixed "TODAS" entry. getWhereAlarmesHrom
 * and getWhereTelemetriaHrom read the same filter fields (empresas, data, operacao, subTipo) and
 * join their conditions with AND. They differ only in how columns are qualified: aht in the first,
 * th or unqualified in the second.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Trirand.Web.Mvc;
using System.Web.Mvc;
using Dapper;
using System.Data.Entity;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHoraService : Services
    {
        /// <summary>
        /// Chooses the query by tipo, compared case-sensitively: "Operacao" lists all operations,
        /// "GrupoDeControle" lists operations linked to the comma-separated ids in grupo, and any
        /// other value lists operations that have realized sectors in the filter's date range whose
        /// macro sector is in the comma-separated macro. The result always has a single key,
        /// "operacao".
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadOperacaoGrupoMacro(string tipo, string grupo, string macro)
        {
            Dictionary<string, List<SelectListItem>> itens = new Dictionary<string, List<SelectListItem>>();

            // Requires vinculacoesRegistros to be a Repository<VinculacoesRegistros>; for any
            // other type the as cast yields null and reading context throws.
            DbContext context = (vinculacoesRegistros as Repository<VinculacoesRegistros>).context;

            // The "TODAS" item with value "0" is always first. In the WHERE builders below, an
            // operacao value of 0 adds no operation condition, so choosing it means no operation
            // filter.
            List<SelectListItem> select = new List<SelectListItem>()
            {
                new SelectListItem(){
                    Text = "TODAS",
                    Value = "0"
                }
            };

            // Stays empty when there is no company list filter, and is appended unchanged to
            // whichever query runs below.
            string clausulaWhereEmpresaFiltro = "";
            if (_filtro.CampoContemValor("empresas"))
            {
                string tipoFilro = _filtro.PegarTipoFiltro("empresas");
                string valorCampo = _filtro.PegarValorCampo("empresas");

                //Se for filtro de lista
                if (tipoFilro.Equals("lista"))
                {
                    // The field value is a JSON array of integers, such as "[3,7]".
                    List<int> empresas = JsonConvert.DeserializeObject<List<int>>(valorCampo);

                    if (empresas.Count > 0)
                    {
                        // The list is seeded with 0 so the IN list is never empty. For [3,7] this
                        // gives " AND o.CODIGOEMPRESA IN (0,3,7)". An empty array adds no clause.
                        // Only integers reach the SQL text.
                        string listaEmpresas = "(0";
                        foreach (int empresa in empresas)
                        {
                            listaEmpresas += "," + empresa.ToString();
                        }
                        listaEmpresas += ")";

                        clausulaWhereEmpresaFiltro = " AND o.CODIGOEMPRESA IN " + listaEmpresas;
                    }
                }
            }

            if (tipo.Equals("Operacao"))
            {
                // Lists every operation not flagged APAGADO = 'F'. Rows map onto
                // TabelaSelectGenerico by column name, and only its codigo and descricao are used.
                List<TabelaSelectGenerico> combos = context.Database.SqlQuery<TabelaSelectGenerico>(
                    @"SELECT DISTINCT o.CODIGO, o.DESCRICAO
                                                                                       FROM operacoes o
                                                                                       WHERE o.APAGADO = 'F'" +
                    clausulaWhereEmpresaFiltro
                ).ToList();

                foreach (TabelaSelectGenerico item in combos)
                {
                    select.Add(new SelectListItem()
                    {
                        Text = item.descricao,
                        Value = item.codigo
                    });
                }

            }
            else if (tipo.Equals("GrupoDeControle"))
            {
                //Neste momento é necessário pegar as operações para poder filtrar no grupo controle
                //Pois na tela é so selecionado o grupo de controle
                string clausulaWhereGrupoControle = "AND gc.CODIGOGRUPOCONTROLE IN (0";

                // Pieces that are empty or not integers are dropped by TryParse. For example,
                // "5,,x,9" becomes "AND gc.CODIGOGRUPOCONTROLE IN (0,5,9)". The seed 0 keeps the
                // list valid when nothing parses, and the clause is then matched by group 0 alone.
                string[] splitGrupo = grupo.Split(',');

                foreach (string grupoNumero in splitGrupo)
                {
                    int numeroGrupo;
                    if (!string.IsNullOrEmpty(grupoNumero) && int.TryParse(grupoNumero, out numeroGrupo))
                    {
                        clausulaWhereGrupoControle += "," + numeroGrupo.ToString();
                    }
                }
                clausulaWhereGrupoControle += ")";

                // The inner join leaves out operations with no row in grupos_controle_veiculos.
                // DISTINCT collapses an operation linked through several matching groups into one
                // item.
                List<TabelaSelectGenerico> combos = context.Database.SqlQuery<TabelaSelectGenerico>(
                    @"SELECT DISTINCT o.CODIGO, o.DESCRICAO
                                                                                       FROM operacoes o
                                                                                       JOIN grupos_controle_veiculos gc ON gc.CODIGOOPERACAO = o.CODIGO
                                                                                       WHERE o.APAGADO = 'F'" +
                    clausulaWhereEmpresaFiltro + " " + clausulaWhereGrupoControle
                ).ToList();

                foreach (TabelaSelectGenerico item in combos)
                {
                    select.Add(new SelectListItem()
                    {
                        Text = item.descricao,
                        Value = item.codigo
                    });
                }
            }
            else
            {
                //Tipo macro setor

                //Pega data inicio e data fim
                string[] splitData = _filtro.PegarValorCampo("data").Split(' ');
                // The first data value is expected as "dd/mm/yyyy" followed by a space and a time.
                // Only the date token is kept and reordered, so "dd/mm/yyyy hh:mm" becomes
                // "yyyy-mm-dd". A date without two slashes throws IndexOutOfRangeException.
                splitData = splitData[0].Split('/');//"ano-mes-dia"
                string dataInicioString = splitData[2] + "-" + splitData[1] + "-" + splitData[0];

                // The second data value is read as the end of the range whatever the filter type
                // is, so this branch needs both values set.
                string[] splitData2 = _filtro.PegarValor2Campo("data").Split(' ');
                splitData2 = splitData2[0].Split('/');
                string dataFimString = splitData2[2] + "-" + splitData2[1] + "-" + splitData2[0];

                // The dates are bound as parameters rather than concatenated. The end date gets "
                // 23:59:59" appended so executions during the whole final day are included.
                string clausulaWhereData = "sr.DATA_EXECUCAO >= @dataInicio ";

                clausulaWhereData += "AND sr.DATA_EXECUCAO <= @dataFim";

                List<object> parametros = new List<object>()
                {
                    new MySqlParameter("@dataInicio", dataInicioString),
                    new MySqlParameter("@dataFim", dataFimString + " 23:59:59")
                };


                //pega Setores
                string clausulaWhereSetores = "AND s.MACRO_SETOR IN ('#NAO#'";

                // The '#NAO#' literal seeds the IN list so it is never empty. Each non-empty piece
                // becomes its own parameter, and the index grows only for kept pieces, so names
                // stay contiguous. For example, "A, ,B" yields IN ('#NAO#', @macro0, @macro1) with
                // the values "A" and "B" after Trim.
                string[] splitMacro = macro.Split(',');
                int indiceMacro = 0;
                foreach (string itemMacro in splitMacro)
                {
                    if (!string.IsNullOrEmpty(itemMacro))
                    {
                        string nomeParametro = "@macro" + indiceMacro.ToString();
                        indiceMacro++;
                        clausulaWhereSetores += ", " + nomeParametro;
                        parametros.Add(new MySqlParameter(nomeParametro, itemMacro.Trim()));
                    }
                }
                clausulaWhereSetores += ")";


                // Rows start from setores_realizados. Because the WHERE tests s.MACRO_SETOR, only
                // executions whose sector matched the join and is in the macro list remain. The
                // company clause filters on the joined operation.
                List<TabelaSelectGenerico> combos = context.Database.SqlQuery<TabelaSelectGenerico>(
                    @"SELECT DISTINCT o.CODIGO, o.DESCRICAO
                                                                                            FROM setores_realizados sr
                                                                                            LEFT JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                                                            LEFT JOIN operacoes o ON o.CODIGO = sr.CODIGOOPERACAO
                                                                                            WHERE " + clausulaWhereData + " " + clausulaWhereSetores + " " + clausulaWhereEmpresaFiltro,
                    parametros.ToArray()
                ).ToList();

                foreach (TabelaSelectGenerico item in combos)
                {
                    select.Add(new SelectListItem()
                    {
                        Text = item.descricao,
                        Value = item.codigo
                    });
                }
            }

            // The same key is used for all three branches, so consumers read one list regardless
            // of tipo.
            itens.Add("operacao", select);
            return itens;
        }

        /// <summary>
        /// Returns only the conditions, with no leading WHERE or AND, and an empty string when no
        /// filter applies. Each later condition is prefixed with " AND " only if something is
        /// already present, so any subset of filters gives valid syntax. Columns are qualified with
        /// aht.
        /// </summary>
        private string getWhereAlarmesHrom()
        {
            string where = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                string tipoFilro = _filtro.PegarTipoFiltro("empresas");
                string valorCampo = _filtro.PegarValorCampo("empresas");

                //Se for filtro de lista
                if (tipoFilro.Equals("lista"))
                {
                    List<int> empresas = JsonConvert.DeserializeObject<List<int>>(valorCampo);

                    if (empresas.Count > 0)
                    {
                        // Same seed-with-0 list as in LoadOperacaoGrupoMacro. For [3,7] this gives
                        // "aht.codigoempresa IN (0,3,7)".
                        string listaEmpresas = "(0";
                        foreach (int empresa in empresas)
                        {
                            listaEmpresas += "," + empresa.ToString();
                        }
                        listaEmpresas += ")";

                        where = "aht.codigoempresa IN " + listaEmpresas;
                    }
                }
            }

            // The value is parsed whenever data has a value, but a condition is added only when
            // the filter type is "entre". Any other type contributes nothing.
            if (_filtro.CampoContemValor("data"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data");
                string valorCampo = _filtro.PegarValorCampo("data");

                //Pega primeiro valor
                string[] splitData = valorCampo.Split(' ');
                //Formata data
                string splitDataHora = splitData[1];
                splitData = splitData[0].Split('/');//"ano-mes-dia"
                // Unlike LoadOperacaoGrupoMacro, the time is kept, so "dd/mm/yyyy hh:mm" becomes
                // "yyyy-mm-dd hh:mm". The value needs a space; without one, splitData[1] throws.
                splitDataHora = splitData[2] + "-" + splitData[1] + "-" + splitData[0] + " " + splitDataHora;

                //Se o tipo for "entre", pegar o segundo valor
                if (tipoFiltro.Equals("entre"))
                {
                    //Pega segundo valor
                    string valorSegundoCampo = _filtro.PegarValor2Campo("data");
                    string[] splitDataSegundoValor = valorSegundoCampo.Split(' ');
                    //Formata data
                    string splitDataSegundoValorHora = splitDataSegundoValor[1];
                    splitDataSegundoValor = splitDataSegundoValor[0].Split('/');//"ano-mes-dia"
                    // The upper bound keeps its own time, so it is not widened to the end of the
                    // day. Both bounds are escaped and quoted as string literals.
                    splitDataSegundoValorHora = splitDataSegundoValor[2] + "-" + splitDataSegundoValor[1] + "-" + splitDataSegundoValor[0] + " " + splitDataSegundoValorHora;

                    if (!string.IsNullOrEmpty(where))
                    {
                        where += " AND ";
                    }

                    where += "aht.datahora >= '" + MySqlHelper.EscapeString(splitDataHora) + "' AND aht.datahora <= '" + MySqlHelper.EscapeString(splitDataSegundoValorHora) + "'";
                }

            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("operacao");
                // Convert.ToInt32 throws FormatException on non-numeric text. The value 0 is the
                // "TODAS" choice from the dropdown and adds no condition.
                int valorCampo = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipoFiltro.Equals("igual"))
                {
                    if (!valorCampo.Equals(0))
                    {
                        if (!string.IsNullOrEmpty(where))
                        {
                            where += " AND ";
                        }

                        where += "aht.codigo_operacao = " + valorCampo.ToString();
                    }
                }

            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("subTipo");
                string valorCampo = _filtro.PegarValorCampo("subTipo");

                //Se for filtro de lista
                if (tipoFiltro.Equals("lista"))
                {
                    // Each comma-separated item must have at least three '|' parts, or indexing
                    // quebraString[2] throws. Split always returns at least one element, so the
                    // Count check does not skip an empty string.
                    List<String> ids = valorCampo.Split(',').ToList();
                    if (ids.Count > 0)
                    {

                        // Each item yields two candidate keys joined with '*': the first part with
                        // the third, and the second part left-padded with zeros to six characters
                        // with the third. For example, "12|34|5" adds '12*5' and '000034*5'. A row
                        // matches when CONCAT(codigo_motorista,'*',codigoempresa) equals a key in
                        // either list, and both lists are seeded with '0' so neither is empty.
                        string listaMotoristas = "('0'";
                        string listaMotoristasPad = "('0'";
                        foreach (string id in ids)
                        {
                            string[] quebraString = id.Split('|');
                            listaMotoristas += ",'" + MySqlHelper.EscapeString(quebraString[0]) + "*" + MySqlHelper.EscapeString(quebraString[2]) + "'";
                            listaMotoristasPad += ",'" + MySqlHelper.EscapeString(quebraString[1].PadLeft(6, '0')) + "*" + MySqlHelper.EscapeString(quebraString[2]) + "'";
                        }
                        listaMotoristas += ")";
                        listaMotoristasPad += ")";


                        if (!string.IsNullOrEmpty(where))
                        {
                            where += " AND ";
                        }

                        where += "(CONCAT(aht.codigo_motorista, '*', aht.codigoempresa) IN " + listaMotoristas +
                                " OR CONCAT(aht.codigo_motorista, '*', aht.codigoempresa) IN " + listaMotoristasPad + ")";
                    }
                }
            }

            return where;
        }

        /// <summary>
        /// Same rules and order as getWhereAlarmesHrom. Only the company and subTipo company
        /// columns are qualified with th; datahora, codigo_operacao and codigo_motorista are
        /// unqualified, so the query using this fragment must not have those names in more than one
        /// joined table.
        /// </summary>
        private string getWhereTelemetriaHrom()
        {
            string where = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                string tipoFilro = _filtro.PegarTipoFiltro("empresas");
                string valorCampo = _filtro.PegarValorCampo("empresas");

                //Se for filtro de lista
                if (tipoFilro.Equals("lista"))
                {
                    // For [3,7] this gives "th.codigoempresa IN (0,3,7)". An empty array leaves
                    // where empty.
                    List<int> empresas = JsonConvert.DeserializeObject<List<int>>(valorCampo);

                    if (empresas.Count > 0)
                    {
                        string listaEmpresas = "(0";
                        foreach (int empresa in empresas)
                        {
                            listaEmpresas += "," + empresa.ToString();
                        }
                        listaEmpresas += ")";

                        where = "th.codigoempresa IN " + listaEmpresas;
                    }
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data");
                string valorCampo = _filtro.PegarValorCampo("data");

                //Pega primeiro valor
                string[] splitData = valorCampo.Split(' ');
                //Formata data
                string splitDataHora = splitData[1];
                splitData = splitData[0].Split('/');//"ano-mes-dia"
                // As in the alarm builder, "dd/mm/yyyy hh:mm" becomes "yyyy-mm-dd hh:mm". Only the
                // "entre" type adds a condition, and it compares against an unqualified datahora.
                splitDataHora = splitData[2] + "-" + splitData[1] + "-" + splitData[0] + " " + splitDataHora;

                //Se o tipo for "entre", pegar o segundo valor
                if (tipoFiltro.Equals("entre"))
                {
                    //Pega segundo valor
                    string valorSegundoCampo = _filtro.PegarValor2Campo("data");
                    string[] splitDataSegundoValor = valorSegundoCampo.Split(' ');
                    //Formata data
                    string splitDataSegundoValorHora = splitDataSegundoValor[1];
                    splitDataSegundoValor = splitDataSegundoValor[0].Split('/');//"ano-mes-dia"
                    splitDataSegundoValorHora = splitDataSegundoValor[2] + "-" + splitDataSegundoValor[1] + "-" + splitDataSegundoValor[0] + " " + splitDataSegundoValorHora;


                    if (!string.IsNullOrEmpty(where))
                    {
                        where += " AND ";
                    }

                    where += "datahora >= '" + MySqlHelper.EscapeString(splitDataHora) + "' AND datahora <= '" + MySqlHelper.EscapeString(splitDataSegundoValorHora) + "'";
                }

            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("operacao");
                // A value of 0 leaves the fragment unchanged. Any other integer is written
                // directly into the text as "codigo_operacao = n".
                int valorCampo = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipoFiltro.Equals("igual"))
                {
                    if (!valorCampo.Equals(0))
                    {
                        if (!string.IsNullOrEmpty(where))
                        {
                            where += " AND ";
                        }

                        where += "codigo_operacao = " + valorCampo.ToString();
                    }
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("subTipo");
                string valorCampo = _filtro.PegarValorCampo("subTipo");

                //Se for filtro de lista
                if (tipoFiltro.Equals("lista"))
                {
                    // Items are parsed the same way as in the alarm builder, "a|b|c" into 'a*c'
                    // and the zero-padded 'b*c'. The concatenation here uses unqualified
                    // codigo_motorista with th.codigoempresa.
                    List<String> ids = valorCampo.Split(',').ToList();
                    if (ids.Count > 0)
                    {
                        string listaMotoristas = "('0'";
                        string listaMotoristasPad = "('0'";
                        foreach (string id in ids)
                        {
                            string[] quebraString = id.Split('|');
                            listaMotoristas += ",'" + MySqlHelper.EscapeString(quebraString[0]) + "*" + MySqlHelper.EscapeString(quebraString[2]) + "'";
                            listaMotoristasPad += ",'" + MySqlHelper.EscapeString(quebraString[1].PadLeft(6, '0')) + "*" + MySqlHelper.EscapeString(quebraString[2]) + "'";
                        }
                        listaMotoristas += ")";
                        listaMotoristasPad += ")";


                        if (!string.IsNullOrEmpty(where))
                        {
                            where += " AND ";
                        }

                        where += "(CONCAT(codigo_motorista, '*', th.codigoempresa) IN " + listaMotoristas +
                                " OR CONCAT(codigo_motorista, '*', th.codigoempresa) IN " + listaMotoristasPad + ")";
                    }
                }
            }

            // An empty result means no filter field produced a condition. The fragment is then
            // empty, and the query that uses it has to allow for that.
            return where;
        }
    }
}
