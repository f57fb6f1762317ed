/*
 * Turns the filter held in _filtro into specification objects, with one builder per telemetry or
 * alarm entity. Every builder except getEspecificationsMotoristaAux works the same way. It starts
 * from a base specification on its entity, then goes through the filter field by field: it reads
 * the field's type and value and, when the type matches, ANDs on a narrower specification. The
 * fields are "empresas" (a JSON integer list), "operacao" (an integer equality), "subTipo" (a
 * comma-separated list) and a date range under "data", "dataHora" or "dataDia". Fields that are
 * absent, carry another filter type, or hold the neutral value (an empty company list, operation
 * 0) add nothing, and no builder writes to _filtro, so the builders can be called in any order
 * once the filter is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Specifications.Relatorios;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHoraService : Services
    {

        /// <summary>
        /// Builds the TelemetriaHro specification from VeiculosNotNull, narrowing it by company
        /// list, operation, the vehicle list in "subTipo", and both the "data" and "dataHora"
        /// ranges. Each field check only reads its own field, so the checks are independent and
        /// their order only changes the order of the And chain.
        /// </summary>
        private IEspecificacao<TelemetriaHro> getEspecifications()
        {
            // The base condition is always present, so even a filter with no fields set returns a
            // specification. Each later step only reassigns espec with espec.And(...), adding to
            // what is already there.
            var espec = EspecificacaoTelemetriaHro.VeiculosNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                // Type and value are read separately. Only the type "lista" is handled, and the
                // comparison is exact, so a field sent with any other type leaves companies
                // unrestricted.
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    // The value must be JSON text for an integer array: "[3,7]" becomes a list
                    // holding 3 and 7. Text that is not such JSON makes JsonConvert throw instead
                    // of skipping the field.
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    // "[]" deserializes to a list with Count 0, so no company condition is added
                    // and every company stays in the result.
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoTelemetriaHro.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                // Convert.ToInt32 runs before the type is checked, so a non-numeric value throws a
                // FormatException whatever the type is.
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // 0 means no operation chosen: with 0 the condition is skipped, while a value
                    // such as 5 adds OperacaoIgual(5).
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoTelemetriaHro.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    // The list is plain comma-separated text, not JSON. "A1,B2" yields "A1" and
                    // "B2", and Split does not trim, so "A1, B2" keeps a leading space on the
                    // second entry. Split always returns at least one entry, so this condition is
                    // added whenever the type is "lista".
                    var lista = valor.Split(',').ToList();                    
                    espec = espec.And(EspecificacaoTelemetriaHro.ListaVeiculos(lista));
                }
            }
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                // A range takes the first value from PegarValorCampo and the second from
                // PegarValor2Campo. Only "entre" is handled, so a one-sided date filter adds
                // nothing.
                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("data");
                    // Convert.ToDateTime parses with the current culture, so the same text can be
                    // read day-first or month-first depending on the server's settings.
                    espec = espec.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            // "dataHora" is a second, separate range fed to the same DataEntre. When both "data"
            // and "dataHora" are set, both conditions are ANDed into the result.
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataHora");
                var valor = _filtro.PegarValorCampo("dataHora");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataHora");
                    espec = espec.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            // Each call builds a new chain from whatever _filtro holds at that moment.
            return espec;
        }

        /// <summary>
        /// Builds the TelemetriaHrom specification from MotoristaNotNull, following the same steps
        /// as getEspecifications. The difference is that the "subTipo" entries go to
        /// ListaMotoristas instead of ListaVeiculos, and "data" is checked before "operacao", which
        /// only reorders the And chain.
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsTelemetriaHrom()
        {
            var espec = EspecificacaoTelemetriaHrom.MotoristaNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    // Same JSON integer-array format as the other builders: "[1]" restricts the
                    // result to company 1.
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    // The Count check keeps an empty array from adding a condition.
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoTelemetriaHrom.ListaEmpresas(lista));
                }

            }            
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("data");
                    // The "data" range is applied as soon as it is present; a later "dataHora"
                    // range is ANDed on top of it.
                    espec = espec.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }                
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                // The value is converted before the type check, as in every builder, so
                // non-numeric text throws here too.
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // A value of 0 skips OperacaoIgual.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoTelemetriaHrom.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    // "7,9" gives the entries "7" and "9", which go to ListaMotoristas untrimmed.
                    var lista = valor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTelemetriaHrom.ListaMotoristas(lista));
                }
            }
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataHora");
                var valor = _filtro.PegarValorCampo("dataHora");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataHora");
                    // Both date ranges can be active at once, each added by its own DataEntre
                    // call.
                    espec = espec.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            return espec;
        }


        /// <summary>
        /// Variant of getEspecificationsTelemetriaHrom in which the caller passes the motorista
        /// list instead of it being taken from "subTipo". This method never reads "subTipo", so a
        /// subTipo sent in the filter has no effect here. Company, "data", operation and "dataHora"
        /// are handled exactly as in the other TelemetriaHrom builder.
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsTelemetriaHromByMotoristas(List<string> motorista)
        {
            var espec = EspecificacaoTelemetriaHrom.MotoristaNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    // A JSON array such as "[2,4]" becomes the company list 2 and 4.
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoTelemetriaHrom.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("data");
                    espec = espec.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // Operation 0 adds no condition.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoTelemetriaHrom.OperacaoIgual(valor));
                }
            }
            // An empty motorista list adds no restriction, so every row that passes the other
            // conditions matches. A list such as ["12","40"] adds ListaMotoristas with exactly
            // those two entries. Unlike the comma split in the other builders, this list can
            // really be empty, so the Count check changes the result.
            if (motorista.Count > 0)
            {
                espec = espec.And(EspecificacaoTelemetriaHrom.ListaMotoristas(motorista));
            }
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataHora");
                var valor = _filtro.PegarValorCampo("dataHora");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataHora");
                    // "dataHora" is checked after the motorista list; this order only affects the
                    // order of the And chain.
                    espec = espec.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            return espec;
        }


        /// <summary>
        /// Builds the TelemetriaHroa1 specification from AgrupamentoNotNull. Here the "subTipo"
        /// entries go to ListaAgrupamento, and both the "data" and "dataHora" ranges are applied
        /// when present.
        /// </summary>
        private IEspecificacao<TelemetriaHroa1> getEspecificationsTelemetriaHroa1()
        {
            var espec = EspecificacaoTelemetriaHroa1.AgrupamentoNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    // A company value that is not a JSON integer array throws here.
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    // The company condition is added only when the list has at least one id.
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoTelemetriaHroa1.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("data");
                    // Both ends of the range are parsed by Convert.ToDateTime, so an unparsable
                    // second value throws even when the first parses.
                    espec = espec.And(EspecificacaoTelemetriaHroa1.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // 0 leaves operations unrestricted.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoTelemetriaHroa1.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    // The split entries go to ListaAgrupamento. "x,y" gives two entries, and ""
                    // still gives one empty entry, which is passed on.
                    var lista = valor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTelemetriaHroa1.ListaAgrupamento(lista));
                }
            }
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataHora");
                var valor = _filtro.PegarValorCampo("dataHora");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataHora");
                    // "dataHora" adds its own DataEntre next to the "data" range.
                    espec = espec.And(EspecificacaoTelemetriaHroa1.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            return espec;
        }

        /// <summary>
        /// Same steps and field order as the TelemetriaHroa1 builder, applied to TelemetriaHroa2
        /// through EspecificacaoTelemetriaHroa2. None of the builders share a helper, so a change
        /// to how a field is parsed has to be repeated in each of them.
        /// </summary>
        private IEspecificacao<TelemetriaHroa2> getEspecificationsTelemetriaHroa2()
        {
            var espec = EspecificacaoTelemetriaHroa2.AgrupamentoNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    // The same JSON integer-array format is used for companies.
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoTelemetriaHroa2.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("data");
                    espec = espec.And(EspecificacaoTelemetriaHroa2.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                // Non-numeric text throws a FormatException before the type is checked.
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // With 0 the operation condition is skipped.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoTelemetriaHroa2.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    // The comma-separated entries go to ListaAgrupamento as they are.
                    var lista = valor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTelemetriaHroa2.ListaAgrupamento(lista));
                }
            }            
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataHora");
                var valor = _filtro.PegarValorCampo("dataHora");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataHora");
                    // The "dataHora" range is ANDed with any "data" range added earlier.
                    espec = espec.And(EspecificacaoTelemetriaHroa2.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            return espec;
        }

        /// <summary>
        /// Returns only the specification built from the matriculas list. Unlike the other builders
        /// it reads nothing from _filtro, so company, operation, list and date filters never reach
        /// this specification.
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsMotoristaAux(List<string> matriculas)
        {
            IEspecificacao<TelemetriaHrom> espec = EspecificacaoTelemetriaHrom.MotoristaPorMatriculaNotNull(matriculas);           
            return espec;
        }

        /// <summary>
        /// Alarm builder for AlarmesHroTelemetria. It uses the same five filter fields as
        /// getEspecifications, starts from VeiculosNotNull, and sends the "subTipo" entries to
        /// ListaVeiculos.
        /// </summary>
        private IEspecificacao<AlarmesHroTelemetria> getEspecificationsAlarmesHroTelemetria()
        {
            var espec = EspecificacaoAlarmesHroTelemetria.VeiculosNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    // "[5]" restricts the alarms to company 5, while "[]" adds nothing because of
                    // the Count check below.
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoAlarmesHroTelemetria.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("data");
                    // A "data" value with any type other than "entre" is ignored.
                    espec = espec.And(EspecificacaoAlarmesHroTelemetria.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // Operation 0 adds no condition.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoAlarmesHroTelemetria.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    var lista = valor.Split(',').ToList();
                    // The entries are not trimmed, so they must match the stored vehicle values
                    // exactly, spaces included.
                    espec = espec.And(EspecificacaoAlarmesHroTelemetria.ListaVeiculos(lista));
                }
            }
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataHora");
                var valor = _filtro.PegarValorCampo("dataHora");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataHora");
                    // "dataHora" is applied together with "data" when both are set.
                    espec = espec.And(EspecificacaoAlarmesHroTelemetria.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            return espec;
        }

        /// <summary>
        /// Alarm builder for AlarmesHromTelemetria. It starts from MotoristaNotNull and sends the
        /// "subTipo" entries to ListaMotoristas, mirroring getEspecificationsTelemetriaHrom field
        /// for field.
        /// </summary>
        private IEspecificacao<AlarmesHromTelemetria> getEspecificationsAlarmesHromTelemetria()
        {
            var espec = EspecificacaoAlarmesHromTelemetria.MotoristaNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    // The company value is parsed as a JSON integer array.
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoAlarmesHromTelemetria.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("data");
                    // Both range ends are converted with the current culture.
                    espec = espec.And(EspecificacaoAlarmesHromTelemetria.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // 0 means no operation filter.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoAlarmesHromTelemetria.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    var lista = valor.Split(',').ToList();
                    // "3,8" gives the motorista entries "3" and "8".
                    espec = espec.And(EspecificacaoAlarmesHromTelemetria.ListaMotoristas(lista));
                }
            }
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataHora");
                var valor = _filtro.PegarValorCampo("dataHora");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataHora");
                    // The "dataHora" range is ANDed on after the list condition.
                    espec = espec.And(EspecificacaoAlarmesHromTelemetria.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            return espec;
        }


        /// <summary>
        /// Alarm builder for AlarmesHroa1Telemetria. It starts from AgrupamentoNotNull and sends
        /// the "subTipo" entries to ListaAgrupamento, with the same company, operation and two
        /// date-range steps as the others.
        /// </summary>
        private IEspecificacao<AlarmesHroa1Telemetria> getEspecificationsAlarmesHroa1Telemetria()
        {
            var espec = EspecificacaoAlarmesHroa1Telemetria.AgrupamentoNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    // An empty company array leaves all companies in.
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("data");
                    // The range is applied only for the type "entre".
                    espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // 0 skips OperacaoIgual.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    var lista = valor.Split(',').ToList();
                    // The split always yields at least one entry, so ListaAgrupamento is added
                    // whenever the type is "lista".
                    espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.ListaAgrupamento(lista));
                }
            }
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataHora");
                var valor = _filtro.PegarValorCampo("dataHora");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataHora");
                    // Both date ranges can apply at the same time.
                    espec = espec.And(EspecificacaoAlarmesHroa1Telemetria.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            return espec;
        }

        /// <summary>
        /// Alarm builder for AlarmesHroa2Telemetria, identical in steps to the
        /// AlarmesHroa1Telemetria builder but built through EspecificacaoAlarmesHroa2Telemetria.
        /// </summary>
        private IEspecificacao<AlarmesHroa2Telemetria> getEspecificationsAlarmesHroa2Telemetria()
        {
            var espec = EspecificacaoAlarmesHroa2Telemetria.AgrupamentoNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    // JSON integer array, for example "[1,2]".
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("data");
                    // The first value comes from PegarValorCampo and the second from
                    // PegarValor2Campo.
                    espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // 0 adds no operation condition.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    var lista = valor.Split(',').ToList();
                    // The entries are passed to ListaAgrupamento untrimmed.
                    espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.ListaAgrupamento(lista));
                }
            }
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataHora");
                var valor = _filtro.PegarValorCampo("dataHora");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataHora");
                    // The "dataHora" range is added when present.
                    espec = espec.And(EspecificacaoAlarmesHroa2Telemetria.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            return espec;
        }

        /// <summary>
        /// Builds the TelemetriaRo specification from VeiculosNotNull. Unlike the Hro builders, it
        /// reads its date range only from "dataDia", so a filter that sets only "data" or
        /// "dataHora" leaves this specification without any date condition.
        /// </summary>
        private IEspecificacao<TelemetriaRo> getEspecificationsTelemetriaRo()
        {
            var espec = EspecificacaoTelemetriaRo.VeiculosNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    // The company condition is added only for a non-empty JSON integer list.
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoTelemetriaRo.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // Operation 0 leaves operations unrestricted.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoTelemetriaRo.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    var lista = valor.Split(',').ToList();
                    // The "subTipo" entries go to ListaVeiculos, as in getEspecifications.
                    espec = espec.And(EspecificacaoTelemetriaRo.ListaVeiculos(lista));
                }
            }
            if (_filtro.CampoContemValor("dataDia"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataDia");
                var valor = _filtro.PegarValorCampo("dataDia");

                // "dataDia" uses the same "entre" pair of values as the other date fields, and
                // only that type is handled.
                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataDia");
                    // Each end is parsed by Convert.ToDateTime, so the order of the two values
                    // must match what DataEntre expects as start and end.
                    espec = espec.And(EspecificacaoTelemetriaRo.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }
            }
            return espec;
        }

        /// <summary>
        /// Builds the TelemetriaRom specification from MotoristaNotNull. The "subTipo" entries go
        /// to ListaMotoristas, and, as in the TelemetriaRo builder, the date range comes only from
        /// "dataDia".
        /// </summary>
        private IEspecificacao<TelemetriaRom> getEspecificationsTelemetriaRom()
        {
            var espec = EspecificacaoTelemetriaRom.MotoristaNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    var lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    // An empty JSON array adds no company condition.
                    if (lista.Count > 0)
                        espec = espec.And(EspecificacaoTelemetriaRom.ListaEmpresas(lista));
                }

            }
            if (_filtro.CampoContemValor("operacao"))
            {
                var tipo = _filtro.PegarTipoFiltro("operacao");
                var valor = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                if (tipo.Equals("igual"))
                {
                    // With 0 the operation condition is skipped.
                    if (!valor.Equals(0))
                        espec = espec.And(EspecificacaoTelemetriaRom.OperacaoIgual(valor));
                }
            }
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipo = _filtro.PegarTipoFiltro("subTipo");
                var valor = _filtro.PegarValorCampo("subTipo");

                if (tipo.Equals("lista"))
                {
                    var lista = valor.Split(',').ToList();
                    // "4,6" yields the motorista entries "4" and "6".
                    espec = espec.And(EspecificacaoTelemetriaRom.ListaMotoristas(lista));
                }
            }
            if (_filtro.CampoContemValor("dataDia"))
            {
                var tipo = _filtro.PegarTipoFiltro("dataDia");
                var valor = _filtro.PegarValorCampo("dataDia");

                if (tipo.Equals("entre"))
                {
                    var valorData2 = _filtro.PegarValor2Campo("dataDia");
                    // The "dataDia" range is the only date condition this builder can add.
                    espec = espec.And(EspecificacaoTelemetriaRom.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valorData2)));
                }               
            }
            // The result combines the base MotoristaNotNull condition with whatever the filter
            // supplied.
            return espec;
        }
    }
}
