/*
 * Filters over AlarmesRomTelemetria rows, each factory wrapping one predicate in
 * EspecificacaoBase. The filters cover a present driver, a company list, an inclusive date window,
 * an operation code and a driver list keyed by driver plus company.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoAlarmesRomTelemetria
    {
        public static IEspecificacao<AlarmesRomTelemetria> MotoristaNotNull()
        {
            return new EspecificacaoBase<AlarmesRomTelemetria>(x => x.codigo_motorista != null);
        }

        public static IEspecificacao<AlarmesRomTelemetria> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<AlarmesRomTelemetria>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<AlarmesRomTelemetria> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            return new EspecificacaoBase<AlarmesRomTelemetria>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<AlarmesRomTelemetria> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<AlarmesRomTelemetria>(x => x.codigo_operacao.Equals(operacao));
        }

        /// <summary>
        /// Each list entry must be the driver code, an asterisk and the company code. Driver 15 of
        /// company 3 matches only "15*3", so the same driver code under another company does not
        /// match.
        /// </summary>
        public static IEspecificacao<AlarmesRomTelemetria> ListaMotoristas(List<string> motoristas)
        {
            return new EspecificacaoBase<AlarmesRomTelemetria>(x => motoristas.Contains(x.codigo_motorista.ToString()+"*"+x.codigoempresa.ToString()));
        }
    }
}
