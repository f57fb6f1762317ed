/*
 * Static factories that each wrap a single lambda over an AlarmesHroa2Telemetria record in an
 * EspecificacaoBase and return it as an IEspecificacao. Callers use them to filter by company,
 * time window, operation code and agrupamento2. The methods share no state, and every call builds
 * a new, independent specification.
 */
namespace Dashboard.Dominio.Specifications.Relatorios
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Contexto.Models;
    using Interfaces;

    public class EspecificacaoAlarmesHroa2Telemetria
    {

        public static IEspecificacao<AlarmesHroa2Telemetria> AgrupamentoNotNull()
        {
            return new EspecificacaoBase<AlarmesHroa2Telemetria>(x => x.agrupamento2 != null);
        }

        public static IEspecificacao<AlarmesHroa2Telemetria> ListaEmpresas(List<int> empresas)
        {
            // The list is captured by reference, so entries added to it after this call still
            // count when the predicate runs.
            return new EspecificacaoBase<AlarmesHroa2Telemetria>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<AlarmesHroa2Telemetria> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            // Both bounds are inclusive, so a record stamped exactly at dataFim is kept.
            return new EspecificacaoBase<AlarmesHroa2Telemetria>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<AlarmesHroa2Telemetria> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<AlarmesHroa2Telemetria>(x => x.codigo_operacao.Equals(operacao));
        }

        public static IEspecificacao<AlarmesHroa2Telemetria> ListaAgrupamento(List<string> agrupamentos)
        {
            return new EspecificacaoBase<AlarmesHroa2Telemetria>(x => agrupamentos.Contains(x.agrupamento2));
        }
    }
}
