/*
 * Supplies filter conditions for TelemetriaRoa2 records, each wrapping one lambda in an
 * EspecificacaoBase. The conditions are linked Agrupamento present, company list, inclusive time
 * window, operation code and a list of agrupamento2 values.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoTelemetriaRoa2
    {
        public static IEspecificacao<TelemetriaRoa2> AgrupamentoNotNull()
        {
            return new EspecificacaoBase<TelemetriaRoa2>(x => x.Agrupamento != null);
        }

        public static IEspecificacao<TelemetriaRoa2> ListaEmpresas(List<int> empresas)
        {
            // codigoempresa is cast to int; an empty list matches nothing.
            return new EspecificacaoBase<TelemetriaRoa2>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<TelemetriaRoa2> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            // Both bounds are inclusive, so a record at exactly dataFim is kept.
            return new EspecificacaoBase<TelemetriaRoa2>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<TelemetriaRoa2> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<TelemetriaRoa2>(x => x.codigo_operacao.Equals(operacao));
        }

        public static IEspecificacao<TelemetriaRoa2> ListaAgrupamento(List<string> agrupamentos)
        {
            // Matches agrupamento2, not agrupamento1, exactly as stored, with no trimming or case
            // folding.
            return new EspecificacaoBase<TelemetriaRoa2>(x => agrupamentos.Contains(x.agrupamento2));
        }
    }
}
