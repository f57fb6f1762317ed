/*
 * Builds the option lists for a telemetry report's filter form. LoadTipo lists the selectable
 * kinds: drivers, vehicles, two grouping levels and the link tables of the chosen operation.
 * LoadSubtipo branches on the chosen kind and lists the matching entities found in the filtered
 * telemetry. LoadVinculacoesRegistros lists parent link records. Each method reads current values
 * from the shared _filtro, queries repositories through the specification builders and returns a
 * one-entry dictionary keyed by the form field to fill. The nested classes are data carriers for
 * ranking rows, view data and aggregated telemetry rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Newtonsoft.Json;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System.Web.Mvc;
using Dashboard.Contexto;

namespace Dashboard.Dominio.Servicos.Relatorios {

    public partial class TelemetriaPorHora : Services {

        /// <summary>
        /// The "tipo" filter selects one branch: vehicle, driver, grouping 1, grouping 2, or a
        /// positive numeric link-table code. Any other value, such as the "nenhum" placeholder from
        /// LoadTipo, fails TryParse and leaves the list empty.
        /// </summary>
        public Dictionary<String, List<SelectListItem>> LoadSubtipo() {
            Dictionary<String, List<SelectListItem>> fill = new Dictionary<String, List<SelectListItem>>();
            List<SelectListItem> result = new List<SelectListItem>();
            String tipo = _filtro.PegarValorCampo("tipo");
            if (tipo.Equals(TIPO_VEICULO)) {
                // Only vehicle codes are projected from the telemetry rows that match the current
                // specifications, so the list is limited to vehicles present in that telemetry.
                Expression<Func<TelemetriaHro, VeiculoAux>> select = x => new VeiculoAux { codigo = (int)x.codigo_veiculo };
                List<int> registros = telemetriaHro.Find<VeiculoAux>(getEspecifications(), select).Select(x => x.codigo).ToList();
                // The captured code list becomes the membership test for the vehicle lookup, which
                // supplies the display fields.
                Expression<Func<Veiculos, Boolean>> where = x => registros.Contains(x.codigo);
                result = veiculos.List(where).ToList().Select(x => {
                    SelectListItem item = new SelectListItem();
                    // Text joins identifier, plate and description with " | ", and Value carries
                    // the vehicle code. For example, code 17 shows as "V17 | ABC1234 | Truck" with
                    // value "17".
                    item.Text = x.identificador + " | " + x.placa + " | " + x.descricao;
                    item.Value = x.codigo.ToString();
                    return item;
                }).ToList();
            } else if (tipo.Equals(TIPO_MOTORISTA)) {
                // Driver codes are strings here, and the company code is projected as text
                // alongside them.
                Expression<Func<TelemetriaHrom, MotoristaAux>> select = x => new MotoristaAux { codigo = x.codigo_motorista, codigo_empresa = x.codigoempresa.ToString() };
                List<String> registros = telemetriaHrom.Find<MotoristaAux>(getEspecificationsTelemetriaHrom(), select).Select(x => x.codigo).ToList();
                List<int> empresas = new List<int>();
                // The company restriction applies only when the "empresas" filter has a value and
                // its type is "lista". Its value is a JSON array, so "[3,7]" becomes [3, 7]. Any
                // other type leaves the list empty.
                if (_filtro.CampoContemValor("empresas")) {
                    String tipoEmpresa = _filtro.PegarTipoFiltro("empresas");
                    var valorEmpresa = _filtro.PegarValorCampo("empresas");
                    if (tipoEmpresa.Equals("lista")) {
                        empresas = JsonConvert.DeserializeObject<List<int>>(valorEmpresa);
                    }
                }
                Expression<Func<Motoristas, Boolean>> where = x => registros.Contains(x.codigo);
                List<Motoristas> entity = null;
                // An empty company list means no company restriction. Otherwise drivers are kept
                // only if their codigoempresa is in the list.
                if (empresas.Count > 0) {
                    entity = motoristas.List(where).Where(x => empresas.Contains(x.codigoempresa)).ToList();
                } else {
                    entity = motoristas.List(where).ToList();
                }
                result = entity.Select(x => {
                    SelectListItem item = new SelectListItem();
                    item.Text = "Matrícula " + x.matricula + " - " + x.nome + " - RFID " + x.codigo;
                    // Value joins driver code and company with '*', so code "A12" in company 5
                    // gives "A12*5". This keeps equal driver codes from different companies apart.
                    item.Value = x.codigo + "*" + x.codigoempresa;
                    return item;
                }).ToList();
                result = result.Distinct().ToList();
            } else if (tipo.Equals(TIPO_AGRUPAMENTO1)) {
                // Grouping level 1 identifiers come from their own telemetry source, and the
                // descriptions come from the shared Agrupamento table.
                Expression<Func<TelemetriaHroa1, AgrupamentoAux>> select = x => new AgrupamentoAux { identificador = x.agrupamento1 };
                List<String> registros = telemetriaHroa1.Find<AgrupamentoAux>(getEspecificationsTelemetriaHroa1(), select).Select(x => x.identificador).ToList();
                Expression<Func<Agrupamento, Boolean>> where = x => registros.Contains(x.identificador);
                result = agrupamento.List(where).ToList().Select(x => {
                    return new SelectListItem { Text = x.identificador + " | " + x.descricao, Value = x.identificador };
                }).ToList();
            } else if (tipo.Equals(TIPO_AGRUPAMENTO2)) {
                // Same as level 1, but it reads the agrupamento2 column from the level-2 telemetry
                // source.
                Expression<Func<TelemetriaHroa2, AgrupamentoAux>> select = x => new AgrupamentoAux { identificador = x.agrupamento2 };
                List<String> registros = telemetriaHroa2.Find<AgrupamentoAux>(getEspecificationsTelemetriaHroa2(), select).Select(x => x.identificador).ToList();
                Expression<Func<Agrupamento, Boolean>> where = x => registros.Contains(x.identificador);
                result = agrupamento.List(where).ToList().Select(x => {
                    return new SelectListItem { Text = x.identificador + " | " + x.descricao, Value = x.identificador };
                }).ToList();
            } else {
                // A numeric tipo is a link-table code, as emitted by LoadTipo from
                // codigo_vinculacoes_tabelas. Zero or a negative number produces an empty list.
                int n;
                bool isNumeric = int.TryParse(tipo, out n);
                if (isNumeric && n > 0) {
                    // Each child link record is fetched with its child code and its link table, so
                    // the table's per-operation settings can be reached.
                    Expression<Func<VinculacoesRegistros, VinculacoesRegistrosAux>> selectVinculos = x => new VinculacoesRegistrosAux { codigo = x.codigo_filho.ToString(), VinculacoesTabelas = x.VinculacoesTabelas };
                    List<VinculacoesRegistrosAux> filhos = vinculacoesRegistros.Find<VinculacoesRegistrosAux>(getEspecificationsVinculacoesRegistros(), selectVinculos).ToList();
                    // Without a chosen parent link, the subtype list stays empty.
                    String vinculoPai = _filtro.PegarValorCampo("vinculoPai");
                    if (!String.IsNullOrEmpty(vinculoPai)) {
                        // Convert.ToInt32 throws on a non-numeric "operacao" value and returns 0
                        // for null.
                        int operacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));
                        // Takes the first operation setting, across the children's link tables,
                        // whose operation equals the chosen one. Its campo_telemetria decides what
                        // the child codes refer to: 1 vehicles, 2 driver registration numbers, 3
                        // grouping 1, 4 grouping 2. No match, or another value, leaves the list
                        // empty.
                        OperacoesVinculacoesTabelas vinculoTabelaBusca = filhos.Select(x => {
                            return x.VinculacoesTabelas.OperacoesVinculacoesTabelas.FirstOrDefault(o => o.codigo_operacoes.Equals(operacao));
                        }).FirstOrDefault(v => v != null);
                        // Child codes are strings. Vehicle codes are converted with ToString
                        // before the comparison, and groupings are compared by identifier.
                        List<String> codigosFilhos = filhos.Select(x => x.codigo).Distinct().ToList();
                        if (vinculoTabelaBusca == null) {
                        } else if (vinculoTabelaBusca.campo_telemetria.Equals(1)) {
                            // Display fields are read through the telemetry row's Veiculo
                            // navigation, so no separate vehicle lookup is needed.
                            Expression<Func<TelemetriaHro, VeiculoAux>> select = x => new VeiculoAux {
                                codigo = (int)x.codigo_veiculo,
                                identificador = x.Veiculo.identificador,
                                placa = x.Veiculo.placa,
                                descricao = x.Veiculo.descricao
                            };
                            // The telemetry query uses the normal specifications, and only
                            // vehicles whose code appears among the child codes are kept
                            // afterwards.
                            result = telemetriaHro.Find<VeiculoAux>(getEspecifications(), select)
                                .Where(x => codigosFilhos.Contains(x.codigo.ToString()))
                                .Select(x => {
                                    SelectListItem item = new SelectListItem();
                                    item.Text = x.identificador + " | " + x.placa + " | " + x.descricao;
                                    item.Value = x.codigo.ToString();
                                    return item;
                                }).ToList();
                        } else if (vinculoTabelaBusca.campo_telemetria.Equals(2)) {
                            Expression<Func<VinculacoesRegistros, VinculacoesRegistrosAux>> selectFilhos = x => new VinculacoesRegistrosAux { descricao = x.descricao_filho, codigo = x.codigo_filho.ToString() };
                            List<VinculacoesRegistrosAux> nomeFilhos = vinculacoesRegistros.Find<VinculacoesRegistrosAux>(getEspecificationsVinculacoesRegistros(), selectFilhos).ToList();
                            // In this branch the child codes are matched against the driver's
                            // matricula, not the driver code.
                            Expression<Func<Motoristas, Boolean>> whereMotoristasRegistros = x => codigosFilhos.Contains(x.matricula);
                            List<Motoristas> entity = null;
                            List<int> empresas = new List<int>();
                            if (_filtro.CampoContemValor("empresas")) {
                                String tipoEmpresa = _filtro.PegarTipoFiltro("empresas");
                                var valorEmpresa = _filtro.PegarValorCampo("empresas");
                                if (tipoEmpresa.Equals("lista")) {
                                    empresas = JsonConvert.DeserializeObject<List<int>>(valorEmpresa);
                                }
                            }
                            // Same company restriction as in the driver branch, built from the
                            // "empresas" list filter.
                            if (empresas.Count > 0) {
                                entity = motoristas.List(whereMotoristasRegistros).Where(x => empresas.Contains(x.codigoempresa)).ToList();
                            } else {
                                entity = motoristas.List(whereMotoristasRegistros).ToList();
                            }
                            Expression<Func<TelemetriaHrom, MotoristaAux>> select = x => new MotoristaAux { codigo = x.codigo_motorista, codigo_empresa = x.codigoempresa.ToString() };
                            // Builds "code*company" keys for drivers that have telemetry rows in
                            // the filtered data, in the same format as the option values.
                            List<String> motoristasEncontrados = telemetriaHrom.Find<MotoristaAux>(getEspecificationsTelemetriaHrom(), select).Select(x => x.codigo + "*" + x.codigo_empresa).ToList();
                            // A driver is listed, with just the name as text, only if its
                            // "code*company" value appears among the telemetry keys. For example,
                            // "A12*5" is kept only if telemetry holds driver A12 in company 5.
                            result = entity.Select(x => {
                                return new SelectListItem { Text = x.nome, Value = x.codigo + "*" + x.codigoempresa };
                            }).Where(x => motoristasEncontrados.Contains(x.Value)).ToList();
                        } else if (vinculoTabelaBusca.campo_telemetria.Equals(3)) {
                            // The description comes through the telemetry row's Agrupamento
                            // navigation, and options are kept only for identifiers among the
                            // child codes.
                            Expression<Func<TelemetriaHroa1, AgrupamentoAux>> select = x => new AgrupamentoAux {
                                identificador = x.agrupamento1,
                                descricao = x.Agrupamento.descricao
                            };
                            result = telemetriaHroa1.Find<AgrupamentoAux>(getEspecificationsTelemetriaHroa1(), select)
                                .Where(x => codigosFilhos.Contains(x.identificador))
                                .Select(x => {
                                    return new SelectListItem { Text = x.identificador + " | " + x.descricao, Value = x.identificador };
                                }).ToList();
                        } else if (vinculoTabelaBusca.campo_telemetria.Equals(4)) {
                            // Level-2 counterpart of the previous branch, reading agrupamento2
                            // from its own telemetry source.
                            Expression<Func<TelemetriaHroa2, AgrupamentoAux>> select = x => new AgrupamentoAux {
                                identificador = x.agrupamento2,
                                descricao = x.Agrupamento.descricao
                            };
                            result = telemetriaHroa2.Find<AgrupamentoAux>(getEspecificationsTelemetriaHroa2(), select)
                                .Where(x => codigosFilhos.Contains(x.identificador))
                                .Select(x => {
                                    return new SelectListItem { Text = x.identificador + " | " + x.descricao, Value = x.identificador };
                                }).ToList();
                        }
                    }
                }
            }
            // The "subtipo" key is always added, even when no branch produced options.
            fill.Add("subtipo", result);
            return fill;
        }

        public Dictionary<String, List<SelectListItem>> LoadVinculacoesRegistros() {
            Dictionary<String, List<SelectListItem>> fill = new Dictionary<String, List<SelectListItem>>();
            // Projects the parent side of each link record: descricao_pai as text and codigo_pai
            // converted to a string as value.
            Expression<Func<VinculacoesRegistros, VinculacoesRegistrosAux>> select = x => new VinculacoesRegistrosAux { descricao = x.descricao_pai, codigo = x.codigo_pai.ToString() };
            List<SelectListItem> result = vinculacoesRegistros.Find<VinculacoesRegistrosAux>(getEspecificationsVinculacoesRegistros(), select).ToList().Select(x => {
                return new SelectListItem { Text = x.descricao, Value = x.codigo };
            }).ToList();
            fill.Add("vinculoPai", result);
            return fill;
        }

        /// <summary>
        /// Three fixed entries always come first. The operation's grouping types and link tables
        /// are appended only when the operation is found.
        /// </summary>
        public Dictionary<String, List<SelectListItem>> LoadTipo() {
            Dictionary<String, List<SelectListItem>> fill = new Dictionary<String, List<SelectListItem>>();
            List<SelectListItem> result = new List<SelectListItem>();
            // "nenhum" does not match any named kind in LoadSubtipo and is not numeric, so
            // choosing it yields an empty subtype list.
            result.Add(new SelectListItem { Text = "Selecionar", Value = "nenhum" });
            result.Add(new SelectListItem { Text = "Motoristas", Value = TIPO_MOTORISTA });
            result.Add(new SelectListItem { Text = "Veículos", Value = TIPO_VEICULO });
            // The "operacao" filter is converted to an int and used as the lookup key. When no
            // operation is found, only the three fixed entries are returned.
            Operacoes operacao = operacoes.Find(Convert.ToInt32(_filtro.PegarValorCampo("operacao")));
            if (operacao != null) {
                // Only grouping types "03" and "04" are offered. "03" maps to TIPO_AGRUPAMENTO1
                // and "04" to TIPO_AGRUPAMENTO2, which is how LoadSubtipo tells the two levels
                // apart.
                foreach (TipoAgrupamento tipo in operacao.TipoAgrupamentos.Where(x => x.identificador.Equals("03") || x.identificador.Equals("04"))) {
                    result.Add(new SelectListItem { Text = tipo.descricao, Value = tipo.identificador.Equals("03") ? TIPO_AGRUPAMENTO1 : TIPO_AGRUPAMENTO2 });
                }
                foreach (OperacoesVinculacoesTabelas o in operacao.OperacoesVinculacoesTabelas) {
                    // The value is the link-table code as text. LoadSubtipo parses it back into a
                    // number and uses it in its numeric branch.
                    result.Add(new SelectListItem { Text = o.VinculacoesTabelas.descricao, Value = o.codigo_vinculacoes_tabelas.ToString() });
                }
            }
            fill.Add("tipo", result);
            return fill;
        }

        /// <summary>
        /// One ranked row for display. The str* properties format the decimals with the "N" format
        /// of the current culture, which adds group separators and uses the culture's default
        /// decimal digits.
        /// </summary>
        public class TelemetriaRanking {

            public int posicao { get; set; }
            public String identificador { get; set; }
            public int codigoEmpresa { get; set; }
            public String descricao { get; set; }
            public Decimal eficiencia { get; set; }
            /// <summary>
            /// Under an en-US culture, an eficiencia of 1234.5 shows as "1,234.50%".
            /// </summary>
            public String strEficiencia { get { return eficiencia.ToString("N") + "%"; } }
            public Decimal inconformidades { get; set; }
            public String strInconformidades { get { return inconformidades.ToString("N"); } }
            public Decimal pontuacao { get; set; }
            public String strPontuacao { get { return pontuacao.ToString("N"); } }
            public decimal? hodometro { get; set; }
            public int operacao { get; set; }
            public int? tempodentrofaixaverde { get; set; }
            public String matricula { get; set; }
        }

        public class TelemetriaViewData {

            /// <summary>
            /// alarmes starts as an empty list, so callers can add alarms without a null check.
            /// </summary>
            public TelemetriaViewData() {
                alarmes = new List<AlarmesAux>();
            }

            public int tempototal { get; set; }
            public int tempomovimento { get; set; }
            public int tempofaixaverde { get; set; }
            public int tempoparado { get; set; }
            public Decimal percmovimento { get; set; }
            public Decimal percparado { get; set; }
            public Decimal velocidademedia { get; set; }
            public Decimal velocidademediaP { get; set; }
            public Decimal eficienciamot { get; set; }
            public Decimal eficienciaope { get; set; }
            public Decimal ieficienciamot { get; set; }
            public Decimal ieficienciaope { get; set; }
            public int codigoveiculo { get; set; }
            public String descricaoveiculo { get; set; }
            public int codigooperacao { get; set; }
            public String descricaooperacao { get; set; }
            public String codigoagrupador { get; set; }
            public String descricaoagrupador { get; set; }
            public DateTime datainicio_selecionado { get; set; }
            public DateTime datafinal_selecionado { get; set; }
            public String datainicio_itinerario { get; set; }
            public String datafinal_itinerario { get; set; }
            public String tipo { get; set; }
            public bool pontos { get; set; }
            public Decimal hodometrocalc { get; set; }
            public Decimal velocidademaxima { get; set; }
            public int consumo_parcial { get; set; }
            public Decimal mediaGiroMotor { get; set; }
            public int freioPe { get; set; }
            public int freioEstacionamento { get; set; }
            public int tempoFaixaVerde { get; set; }
            public int tempoDentroFaixaVerde { get; set; }
            public Decimal nota { get; set; }
            public String tipo_relatorio { get; set; }
            public bool filroPorOperacao { get; set; }
            public List<AlarmesAux> alarmes { get; set; }
        }

        public partial class TelemetriaAux {

            /// <summary>
            /// Every field except codigoEmpresa is nullable, so a projection that leaves a field
            /// unset produces null instead of a default such as zero.
            /// </summary>
            public int? operacao { get; set; }
            public int? codigo_veiculo { get; set; }
            public String codigo_agrupador { get; set; }
            public int codigoEmpresa { get; set; }
            public String identificador_agrupador { get; set; }
            public DateTime? dataHora { get; set; }

            public DateTime? datainicio { get; set; }
            public DateTime? datafinal { get; set; }
            public int? qtde_freio_pe { get; set; }
            public decimal? hodometrocalc { get; set; }
            public String descricaoveiculo { get; set; }
            public String descricaooperacao { get; set; }
        }

    }

}
