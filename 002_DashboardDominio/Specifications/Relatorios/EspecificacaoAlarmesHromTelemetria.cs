/*
 * Static factories that each wrap a single lambda over an AlarmesHromTelemetria record in an
 * EspecificacaoBase and return it as an IEspecificacao. They filter by company, time window,
 * operation code and driver. No state is shared, and each call returns a new specification.
 */
namespace Dashboard.Dominio.Specifications.Relatorios
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Contexto.Models;
    using Interfaces;

    public class EspecificacaoAlarmesHromTelemetria
    {

        public static IEspecificacao<AlarmesHromTelemetria> MotoristaNotNull()
        {
            return new EspecificacaoBase<AlarmesHromTelemetria>(x => x.codigo_motorista != null);
        }
        
        public static IEspecificacao<AlarmesHromTelemetria> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<AlarmesHromTelemetria>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<AlarmesHromTelemetria> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            // Both bounds are inclusive.
            return new EspecificacaoBase<AlarmesHromTelemetria>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<AlarmesHromTelemetria> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<AlarmesHromTelemetria>(x => x.codigo_operacao.Equals(operacao));
        }
        public static IEspecificacao<AlarmesHromTelemetria> ListaMotoristas(List<string> motoristas)
        {
            // The key is codigo_motorista, an asterisk, then codigoempresa, so every list entry
            // must use that form. For example, driver 123 in company 4 matches only "123*4".
            return new EspecificacaoBase<AlarmesHromTelemetria>(x => motoristas.Contains(x.codigo_motorista.ToString() + "*" + x.codigoempresa.ToString()));
        }
    }
}
