/*
 * Builds the option lists for the filter dropdowns of the hourly telemetry report. Each Load
 * method reads the current filter from the shared _filtro and returns a dictionary with one entry,
 * keyed by the filter field it fills: "tipo", "subtipo" or "vinculoPai". LoadTipo produces the
 * values that LoadSubtipo branches on: fixed constants for drivers and vehicles, group constants
 * for agrupamentos, and numeric table-link codes. LoadSubtipo narrows each list to codes that
 * appear in telemetry returned by the spec methods, so it depends on the filter being set first.
 * The nested classes are plain row and view-data holders for the report.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;


namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHoraService : Interfaces.Services
    {   
        #region [ Carregamento dos combos ]

        /// <summary>
        /// Método responsável por carregar o combo de subtipo, que são os veículos, motoristas ou agrupamentos baseado no tipo selecionado 
        /// </summary>
        /// <returns>
        /// Lista de itens para o combo de subtipo
        /// </returns>
        public Dictionary<string, List<SelectListItem>> LoadSubtipo()
        {
            // The result holds a single "subtipo" entry; items starts empty, so a tipo that
            // matches no branch still returns the key with an empty list.
            var retorno = new Dictionary<string, List<SelectListItem>>();
            var items = new List<SelectListItem>();

            // tipo must not be null, because every branch below calls Equals or TryParse on it.
            var tipo = _filtro.PegarValorCampo("tipo");
            // Only the TryParse in the last branch assigns this value.
            int codigoTipo;
            
            //se o tipo é veiculo
            if (tipo.Equals(TIPO_VEICULO))
            {
                //cria a expressão para pegar apenas o codigo do veiculo
                Expression<Func<TelemetriaHro, VeiculoAux>> select = x => new VeiculoAux()
                {
                    codigo = (int)x.codigo_veiculo,
                };

                //recupera todos os códigos que encontrou na telemetria hro  
                var registros = telemetriaHro.Find(getEspecifications(), select).Select(x => x.codigo).ToList();

                //cria a especificação onde todos os veículos da listagem acima serão retornados
                Expression<Func<Veiculos, bool>> where = x => registros.Contains(x.codigo);

                //seleciona todos os veículos onde o código esteja dentro da lista
                var items_aux = veiculos.List(where).ToList();

                //passa os itens recuperados para a lista de seleção
                items = items_aux.Select(x =>
                {
                    var data = new SelectListItem();
                    // Produces an entry such as "identificador | placa | descricao", with the
                    // vehicle code as the value (vehicle 15 gives "15").
                    data.Text = x.identificador + " | " + x.placa + " | " + x.descricao;
                    data.Value = x.codigo.ToString();
                    return data;
                }).ToList();
            }
                //se é motorista
            else if (tipo.Equals(TIPO_MOTORISTA))
            {
                //cria a expressão para pegar apenas o codigo
                Expression<Func<TelemetriaHrom, MotoristaAux>> select = x => new MotoristaAux()
                {
                    codigo = x.codigo_motorista,
                    codigo_empresa = x.codigoempresa.ToString()
                };

                //recupera todos os códigos dos motoristas na telemetria hrom 
                var registros = telemetriaHrom.Find(getEspecificationsTelemetriaHrom(), select).Select(x => x.codigo).ToList();

                // An empty list means no company restriction is applied below.
                var empresas = new List<int>();

                // The companies are parsed only when the filter type is "lista". Its value must
                // then be a JSON int array such as "[1,3]". Any other filter type leaves the list
                // empty, and no company filtering happens.
                if (_filtro.CampoContemValor("empresas"))
                {
                    var tipoFiltroEmpresas = _filtro.PegarTipoFiltro("empresas");
                    var valueFiltroEmpresas = _filtro.PegarValorCampo("empresas");

                    if (tipoFiltroEmpresas.Equals("lista"))
                    {
                        empresas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(valueFiltroEmpresas);
                    }
                }

                // All drivers are loaded into memory before Where runs, so Trim and PadLeft run in
                // C#. A driver needs a non-empty matricula, and either its trimmed codigo or its
                // matricula left-padded to six zeros must appear in the telemetry codes. For
                // example, matricula "123" matches the telemetry code "000123".
                var items_aux = motoristas.List()
                                          .ToList()
                                          .Where(x => (!string.IsNullOrEmpty(x.matricula) && registros.Contains(x.codigo.Trim()))
                                                   || (!string.IsNullOrEmpty(x.matricula) && registros.Contains(x.matricula.Trim().PadLeft(6, '0')))).ToList();
                // The company filter runs after the telemetry match and only narrows the matched
                // drivers.
                if(empresas.Count>0) items_aux  = items_aux.Where(x => empresas.Contains(x.codigoempresa)).ToList();

                //seleciona todos os motoristas 
                items = items_aux.Select(x =>
                {
                    var data = new SelectListItem();
                    data.Text = "Matrícula " + x.matricula + " - " + x.nome + " - RFID " + x.codigo;
                    // The value packs three parts joined by "|": codigo "ABC", matricula "123" and
                    // company 7 give "ABC|123|7". The matricula here is trimmed but not padded.
                    data.Value = x.codigo.Trim() + "|" + x.matricula.Trim() + "|" + x.codigoempresa.ToString();
                    return data;
                })
                                 .ToList();

                items = items.Distinct().ToList();
            }
                //se é agrupamento 01
            else if (tipo.Equals(TIPO_AGRUPAMENTO1))
            {
                //cria a expressão para pegar apenas o codigo
                Expression<Func<TelemetriaHroa1, AgrupamentoAux>> select = x => new AgrupamentoAux()
                    {
                        identificador = x.agrupamento1
                    };

                //recupera todos os códigos dos agrupamento 1 na telemetria hroa1
                var registros = telemetriaHroa1.Find(getEspecificationsTelemetriaHroa1(), select).Select(x => x.identificador).ToList();

                //cria a especificação onde todos os agrupamentos da listagem acima estarão dentro dela
                Expression<Func<Agrupamento, bool>> where = x => registros.Contains(x.identificador);

                //seleciona todos os agrupamentos 
                var items_aux = agrupamento.List(where).ToList()
                                                    .Select(x => new SelectListItem()
                                                    {
                                                        Text = x.identificador + " | " + x.descricao,
                                                        Value = x.identificador
                                                    }).ToList();

                // Identifiers come from the agrupamento1 telemetry, and only Agrupamento rows
                // whose identificador is in that list are offered. The group 2 branch below
                // follows the same steps with the agrupamento2 source.
                items = items_aux;
            }

                //se é agrupamento 02
            else if (tipo.Equals(TIPO_AGRUPAMENTO2))
            {
                //cria a expressão para pegar apenas o codigo
                Expression<Func<TelemetriaHroa2, AgrupamentoAux>> select = x => new AgrupamentoAux()
                {
                    identificador = x.agrupamento2
                };

                //recupera todos os códigos dos agrupamento 2 na telemetria hroa2
                var registros = telemetriaHroa2.Find(getEspecificationsTelemetriaHroa2(), select).Select(x => x.identificador).ToList();

                //cria a especificação onde todos os agrupamentos da listagem acima estarão dentro dela
                Expression<Func<Agrupamento, bool>> where = x => registros.Contains(x.identificador);

                //seleciona todos os agrupamentos 
                var items_aux = agrupamento.List(where).ToList()
                                                    .Select(x => new SelectListItem()
                                                    {
                                                        Text = x.identificador + " | " + x.descricao,
                                                        Value = x.identificador
                                                    }).ToList();

                items = items_aux;
            }
                //caso seja vinculação de registros
            else if (int.TryParse(tipo, out codigoTipo) && codigoTipo > 0)
            {
                // This branch is reached only when tipo matched none of the constants above and
                // parses to a positive integer. That is the form LoadTipo uses for table-link
                // entries (codigo_vinculacoes_tabelas). The projection keeps each child code as a
                // string, together with its VinculacoesTabelas navigation, so the matching
                // operation link can be found below.
                Expression<Func<VinculacoesRegistros, VinculacoesRegistrosAux>> select = x => new VinculacoesRegistrosAux()
                {
                    codigo = x.codigo_filho.ToString(),
                    VinculacoesTabelas = x.VinculacoesTabelas
                };
                List<VinculacoesRegistrosAux> itemRegistro = vinculacoesRegistros.Find(getEspecificationsVinculacoesRegistros(), select).ToList();

                // Items are filled only when a parent link is selected; otherwise the subtype list
                // stays empty.
                if (!string.IsNullOrEmpty(_filtro.PegarValorCampo("vinculoPai")))
                {
                    // Convert.ToInt32 returns 0 for a null value and throws FormatException for
                    // non-numeric text.
                    int operacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));
                    // Across all records, this takes the first table-link operation entry whose
                    // operation code equals the selected operation. The inner FirstOrDefault gives
                    // null for records without one, and the outer FirstOrDefault skips those
                    // nulls.
                    OperacoesVinculacoesTabelas opteleme = itemRegistro.Select(x => x.VinculacoesTabelas.OperacoesVinculacoesTabelas.FirstOrDefault(o => o.codigo_operacoes.Equals(operacao))).FirstOrDefault(o => o != null);
                    // With no matching operation entry, the method returns early with an empty
                    // "subtipo" list, the same shape as the normal exit.
                    if (opteleme == null) { retorno.Add("subtipo", items); return retorno; }

                    // The distinct child codes, as strings, filter whichever telemetry source
                    // campo_telemetria selects below.
                    List<string> codigosFilhos = itemRegistro.Select(x => x.codigo).Distinct().ToList();

                    // campo_telemetria selects what the child codes refer to: 1 for vehicles, 2
                    // for drivers, 3 for group 1 and 4 for group 2. Any other value leaves items
                    // empty.
                    if (opteleme.campo_telemetria.Equals(1))
                    {
                        // Vehicle fields come through the Veiculo navigation, so no separate
                        // vehicle query is needed, unlike the plain vehicle branch.
                        Expression<Func<TelemetriaHro, VeiculoAux>> where = x => new VeiculoAux() {
                            codigo = (int)x.codigo_veiculo,
                            identificador=x.Veiculo.identificador,
                            placa=x.Veiculo.placa,
                            descricao=x.Veiculo.descricao,
                        };
                        var retTelemetria = telemetriaHro.Find(getEspecifications(), where);
                        // The filter runs after Find. Each child code is compared with the vehicle
                        // code rendered as a string, so child "15" matches vehicle 15.
                        items = retTelemetria.Where(x => codigosFilhos.Contains(x.codigo.ToString())).Select (x => {
                          var data = new SelectListItem();
                          data.Text = x.identificador + " | " + x.placa + " | " + x.descricao;
                          data.Value = x.codigo.ToString();
                          return data;
                        }).ToList();
                    }
                    else if (opteleme.campo_telemetria.Equals(2))
                    {
                        Expression<Func<VinculacoesRegistros, VinculacoesRegistrosAux>> select2 = x => new VinculacoesRegistrosAux()
                        {
                            descricao = x.descricao_filho,
                            codigo=x.codigo_filho.ToString()
                        };
                        List<VinculacoesRegistrosAux> item = vinculacoesRegistros.Find(getEspecificationsVinculacoesRegistros(), select2).ToList();

                        // Here child codes are compared with the driver matricula by exact string
                        // equality, with no trimming or padding.
                        Expression<Func<Motoristas, bool>> whereMot = x => codigosFilhos.Contains(x.matricula);

                        var lstMotoristas = new List<Motoristas>();
                        var empresas = new List<int>();

                        if (_filtro.CampoContemValor("empresas"))
                        {
                            var tipoFiltroEmpresas = _filtro.PegarTipoFiltro("empresas");
                            var valueFiltroEmpresas = _filtro.PegarValorCampo("empresas");

                            if (tipoFiltroEmpresas.Equals("lista"))
                            {
                                empresas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(valueFiltroEmpresas);
                            }
                        }

                        // The company restriction is applied after the matricula query, and only
                        // when a "lista" filter produced at least one company.
                        if(empresas.Count>0)
                            lstMotoristas = motoristas.List(whereMot).Where(x => empresas.Contains(x.codigoempresa)).ToList();
                        else
                            lstMotoristas = motoristas.List(whereMot).ToList();

                        Expression<Func<TelemetriaHrom, MotoristaAux>> where = x => new MotoristaAux()
                        {
                            codigo = x.codigo_motorista,
                            codigo_empresa=x.codigoempresa.ToString()
                        };

                        // This builds "code*company" keys from telemetry, so driver "ABC" of
                        // company 7 gives "ABC*7". Unlike the plain driver branch, codigo is not
                        // trimmed here.
                        var motoristasEncontrados = telemetriaHrom.Find(getEspecificationsTelemetriaHrom(), where).Select(x => x.codigo + "*" + x.codigo_empresa).ToList();

                        // A driver is kept only if its own "codigo*codigoempresa" key appears in
                        // the telemetry keys. It must therefore match a child by matricula and
                        // also have telemetry under the same company. The value format differs
                        // from the "|" format of the plain driver branch.
                        items = lstMotoristas.Select(x => new SelectListItem()
                        {
                            Text = x.nome,
                            Value = x.codigo + "*" + x.codigoempresa.ToString()
                        }).ToList().Where(x => motoristasEncontrados.Contains(x.Value)).ToList();
                    }
                    else if (opteleme.campo_telemetria.Equals(3))
                    {
                        //cria a expressão para pegar apenas o codigo
                        Expression<Func<TelemetriaHroa1, AgrupamentoAux>> select3 = x => new AgrupamentoAux()
                        {
                            identificador = x.agrupamento1,
                            descricao = x.Agrupamento.descricao
                        };

                        //recupera todos os códigos dos agrupamento 1 na telemetria hroa1
                        var retDados = telemetriaHroa1.Find(getEspecificationsTelemetriaHroa1(), select3);

                        //seleciona todos os agrupamentos 
                        var items_aux = retDados.Where(x => codigosFilhos.Contains(x.identificador)).Select(x => new SelectListItem()
                        {
                            Text = x.identificador + " | " + x.descricao,
                            Value = x.identificador
                        }).ToList();

                        // For group 1, the description comes from the Agrupamento navigation of
                        // each telemetry row, and only rows whose identifier is a child code are
                        // kept. The group 2 branch below uses agrupamento2 in the same way.
                        items = items_aux;
                    }

                    else if (opteleme.campo_telemetria.Equals(4))
                    {
                        //cria a expressão para pegar apenas o codigo
                        Expression<Func<TelemetriaHroa2, AgrupamentoAux>> select3 = x => new AgrupamentoAux()
                        {
                            identificador = x.agrupamento2,
                            descricao = x.Agrupamento.descricao
                        };

                        //recupera todos os códigos dos agrupamento 2 na telemetria hroa2
                        var retDados = telemetriaHroa2.Find(getEspecificationsTelemetriaHroa2(), select3);

                        //seleciona todos os agrupamentos 
                        var items_aux = retDados.Where(x => codigosFilhos.Contains(x.identificador)).Select(x => new SelectListItem()
                        {
                            Text = x.identificador + " | " + x.descricao,
                            Value = x.identificador
                        }).ToList();

                        items = items_aux;
                    }
                }
            }

            // This is the common exit for every branch that did not return early.
            retorno.Add("subtipo", items);

            return retorno;
        }

        /// <summary>
        /// Fills the parent-link combo from the link records selected by
        /// getEspecificationsVinculacoesRegistros. It yields one item per record, with the parent
        /// description as text and the parent code as value. No Distinct is applied, so a parent
        /// with several matching records is listed once per record. LoadSubtipo later reads the
        /// chosen value under the "vinculoPai" field.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadVinculacoesRegistros()
        {
            var retorno = new Dictionary<string, List<SelectListItem>>();
            Expression<Func<VinculacoesRegistros, VinculacoesRegistrosAux>> select = x => new VinculacoesRegistrosAux()
            {
                descricao = x.descricao_pai,
                codigo = x.codigo_pai.ToString(),
            };
            //busca todos os registro de vinculação de agrupamentos
            List<VinculacoesRegistrosAux> result = vinculacoesRegistros.Find(getEspecificationsVinculacoesRegistros(), select).ToList();
            List<SelectListItem> items = result.Select(x => new SelectListItem()
            {
                Text = x.descricao,
                Value = x.codigo,
            }).ToList();
            retorno.Add("vinculoPai", items);
            return retorno;
        }

        /// <summary>
        /// Método responsável por carregar o combo do tipo, que são "Selecionar", "Motoristas", "Veículos",
        /// os agrupamentos e as vinculações de tabelas da operação selecionada
        /// </summary>
        /// <returns>
        /// Lista de itens para o combo de tipo
        /// </returns>
        public Dictionary<string, List<SelectListItem>> LoadTipo()
        {
            var retorno = new Dictionary<string, List<SelectListItem>>();
            //retorna a operação selecionada na combobox
            var operacaoCodigo = _filtro.PegarValorCampo("operacao");

            // Three entries are listed first in every case: the "nenhum" placeholder, then drivers
            // and vehicles.
            var items = new List<SelectListItem>()
                       {
                           new SelectListItem()
                           {
                               Text = "Selecionar",
                               Value = "nenhum",
                           },
                           new SelectListItem()
                           {
                               Text = "Motoristas",
                               Value = TIPO_MOTORISTA,
                           },
                           new SelectListItem()
                           {
                               Text = "Veículos",
                               Value = TIPO_VEICULO,
                           }
                       };

            // The selected operation code is converted with Convert.ToInt32, so null becomes 0.
            // When Find returns no operation, the combo keeps only the three fixed entries.
            var operacao = operacoes.Find(Convert.ToInt32(operacaoCodigo));
            if (operacao != null)
            {
                // Only group types "03" and "04" become entries, mapped to the group 1 and group 2
                // constants; every other identifier is ignored.
                foreach (var tipo in operacao.TipoAgrupamentos.Where(x => x.identificador.Equals("03") ||
                                                                          x.identificador.Equals("04")))
                {
                    items.Add(new SelectListItem()
                    {
                        Text = tipo.descricao,
                        Value = tipo.identificador.Equals("03") ? TIPO_AGRUPAMENTO1 : TIPO_AGRUPAMENTO2
                    });
                }

                //Se existir vinculação no cadastro de operações para Filhos de Vinculações de tabelas com Telemetria hora.
                foreach (var opteleme in operacao.OperacoesVinculacoesTabelas)
                {
                    // Each table link of the operation is added with its numeric code as the
                    // value. LoadSubtipo recognises these by int.TryParse after the constant
                    // checks fail.
                    items.Add(new SelectListItem()
                    {
                        Text = opteleme.VinculacoesTabelas.descricao,
                        Value = opteleme.codigo_vinculacoes_tabelas.ToString(),
                    });
                }
            }
                               
            retorno.Add("tipo", items);

            return retorno;
        }
        #endregion
        #region [ Aux Classes ]

        /// <summary>
        /// A ranking row for the report. The str* properties are read-only renderings of the
        /// decimal fields, using the current culture's "N" format.
        /// </summary>
        public class TelemetriaRanking
        {
            public int posicao { get; set; }
            public string identificador { get; set; }
            public int codigoEmpresa { get; set; }
            public string descricao { get; set; }
            public decimal eficiencia { get; set; }
            public string strEficiencia
            {
                // "N" gives two decimals with group separators, so an eficiencia of 87.5 renders
                // as "87.50%" under an en-US culture.
                get { return eficiencia.ToString("N") + "%"; }
            }
            public decimal? hodometro { get; set; }
            public decimal inconformidades { get; set; }
            public string strInconformidades
            {
                get { return inconformidades.ToString("N"); }
            }
            public decimal pontuacao { get; set; }
            public string strPontuacao
            {
                get { return pontuacao.ToString("N"); }
            }
            public int operacao { get; set; }
            public long?  tempodentrofaixaverde { get; set; }

            public string matricula { get; set; }
        }


        public partial class TelemetriaViewData
        {
            /** RESUMO **/
            public int tempototal { get; set; }
            public int tempomovimento { get; set; }
            public int tempofaixaverde { get; set; }
            public int tempoparado { get; set; }
            public decimal percmovimento { get; set; }
            public decimal percparado { get; set; }
            public decimal velocidademedia { get; set; }
            public decimal velocidademediaP { get; set; }
            public decimal eficienciamot { get; set; }
            public decimal eficienciaope { get; set; }
            public decimal ieficienciamot { get; set; }
            public decimal ieficienciaope { get; set; }
            public int codigoveiculo { get; set; }
            public string descricaoveiculo { get; set; }
            public int codigooperacao { get; set; }
            public string descricaooperacao { get; set; }
            public string codigoagrupador { get; set; }
            public string descricaoagrupador { get; set; }
            public DateTime datainicio_selecionado { get; set; }
            public DateTime datafinal_selecionado { get; set; }
            public string datainicio_itinerario { get; set; }
            public string datafinal_itinerario { get; set; }

            //O tipo pode ser Motorista, veículo, agrupamento 1 ou 2
            public string tipo { get; set; }
            public bool pontos { get; set; }

            public decimal hodometrocalc { get; set; }
            public decimal velocidademaxima { get; set; }
            public int consumo_parcial { get; set; }
            public float kmporlitro { get; set; }

            public decimal mediaGiroMotor { get; set; }
            public int freioPe { get; set; }

            public int totalveiculos { get; set; }

            /// <summary>
            /// The constructor sets alarmes to an empty list, so a new instance never exposes it as
            /// null.
            /// </summary>
            public TelemetriaViewData()
            {
                alarmes = new List<AlarmesAux>();  
            }
        }
        #endregion
    }
}
