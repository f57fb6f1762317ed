/*
 * Static factories that each wrap a single lambda over a TelemetriaHroa2 record in an
 * EspecificacaoBase and return it as an IEspecificacao. They filter by company, inclusive time
 * window, operation code and grouping. Each call builds a new, independent specification.
 */
namespace Dashboard.Dominio.Specifications.Relatorios
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Contexto.Models;
    using Interfaces;

    public class EspecificacaoTelemetriaHroa2
    {

        public static IEspecificacao<TelemetriaHroa2> AgrupamentoNotNull()
        {
            // Tests the Agrupamento member.
            return new EspecificacaoBase<TelemetriaHroa2>(x => x.Agrupamento != null);
        }

        public static IEspecificacao<TelemetriaHroa2> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<TelemetriaHroa2>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<TelemetriaHroa2> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            return new EspecificacaoBase<TelemetriaHroa2>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<TelemetriaHroa2> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<TelemetriaHroa2>(x => x.codigo_operacao.Equals(operacao));
        }
        public static IEspecificacao<TelemetriaHroa2> ListaAgrupamento(List<string> agrupamentos)
        {
            // Matches on agrupamento2, which is a different member from the Agrupamento tested by
            // AgrupamentoNotNull above.
            return new EspecificacaoBase<TelemetriaHroa2>(x => agrupamentos.Contains(x.agrupamento2));
        }
    }
}
