/*
 * Supplies filter conditions for TelemetriaRom records, each wrapping one lambda in an
 * EspecificacaoBase. The conditions are linked Motorista present, company list, inclusive time
 * window, operation code, and a driver list keyed by driver and company together.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoTelemetriaRom
    {
        public static IEspecificacao<TelemetriaRom> MotoristaNotNull()
        {
            return new EspecificacaoBase<TelemetriaRom>(x => x.Motorista != null);
        }

        public static IEspecificacao<TelemetriaRom> ListaEmpresas(List<int> empresas)
        {
            // codigoempresa is cast to int; an empty list matches nothing.
            return new EspecificacaoBase<TelemetriaRom>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<TelemetriaRom> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            // Both bounds are inclusive.
            return new EspecificacaoBase<TelemetriaRom>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<TelemetriaRom> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<TelemetriaRom>(x => x.codigo_operacao.Equals(operacao));
        }

        public static IEspecificacao<TelemetriaRom> ListaMotoristas(List<string> motoristas)
        {
            // Builds the key "motorista*empresa", so a driver is matched only within its company.
            // Driver code 15 at company 3 matches the entry "15*3" but not "15*4".
            return new EspecificacaoBase<TelemetriaRom>(x => motoristas.Contains(x.codigo_motorista + "*" + x.codigoempresa));
        }
    }
}
