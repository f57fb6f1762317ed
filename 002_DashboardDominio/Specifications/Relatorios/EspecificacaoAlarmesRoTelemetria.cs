/*
 * Static factories that each wrap one predicate over AlarmesRoTelemetria rows in an
 * EspecificacaoBase. The filters cover a non-null vehicle, a company list, a date window, an
 * operation code and a vehicle list.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoAlarmesRoTelemetria
    {
        public static IEspecificacao<AlarmesRoTelemetria> VeiculosNotNull()
        {
            return new EspecificacaoBase<AlarmesRoTelemetria>(x => x.Veiculo != null);
        }

        public static IEspecificacao<AlarmesRoTelemetria> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<AlarmesRoTelemetria>(x => empresas.Contains((int)x.codigoempresa));
        }

        /// <summary>
        /// Both bounds are inclusive. A dataFim at midnight therefore keeps only the alarms stamped
        /// exactly at that instant of its day, so covering a whole last day needs a later time.
        /// </summary>
        public static IEspecificacao<AlarmesRoTelemetria> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            return new EspecificacaoBase<AlarmesRoTelemetria>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<AlarmesRoTelemetria> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<AlarmesRoTelemetria>(x => x.codigo_operacao.Equals(operacao));
        }

        /// <summary>
        /// Vehicle codes are compared through ToString, so the list must hold their text form, e.g.
        /// code 105 as "105".
        /// </summary>
        public static IEspecificacao<AlarmesRoTelemetria> ListaVeiculos(List<string> veiculos)
        {
            return new EspecificacaoBase<AlarmesRoTelemetria>(x => veiculos.Contains(x.codigo_veiculo.ToString()));
        }
    }
}
