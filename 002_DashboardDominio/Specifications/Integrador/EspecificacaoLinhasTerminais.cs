/*
 * Static factory methods that each wrap one lambda predicate over LinhasTerminais in an
 * EspecificacaoBase and return it as an IEspecificacao. The predicates stay expression trees, so
 * callers can join them with And, as the report service does with its own specifications, and pass
 * the result to a repository Find. Null checks live in their own factories, so callers choose
 * which guards to combine.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using System;
using System.Linq.Expressions;

namespace Dashboard.Dominio.Specifications.Integrador
{
    public class EspecificacaoLinhasTerminais
    {
        public static IEspecificacao<LinhasTerminais> LinhasTabelasNotNull()
        {
            Expression<Func<LinhasTerminais, bool>> specification = (x => x.LinhasTabelas != null);
            IEspecificacao<LinhasTerminais> especificacao = new EspecificacaoBase<LinhasTerminais>(specification);
            return especificacao;
        }

        public static IEspecificacao<LinhasTerminais> ChegadaNotNull()
        {
            Expression<Func<LinhasTerminais, bool>> specification = (x => x.hora_realizada_chegada != null);
            IEspecificacao<LinhasTerminais> especificacao = new EspecificacaoBase<LinhasTerminais>(specification);
            return especificacao;
        }

        /// <summary>
        /// Matches on the calendar day only, comparing Day, Month and Year one by one, so arrivals
        /// at 08:00 and at 23:59 on the same day as data both pass. The cast of
        /// hora_realizada_chegada assumes a value, and ChegadaNotNull is the factory that keeps out
        /// rows with no arrival.
        /// </summary>
        public static IEspecificacao<LinhasTerminais> DataIgual(DateTime data)
        {
            Expression<Func<LinhasTerminais, bool>> specification = (x => 
                ((DateTime)x.hora_realizada_chegada).Day == data.Day && 
                ((DateTime)x.hora_realizada_chegada).Month == data.Month &&
                ((DateTime)x.hora_realizada_chegada).Year == data.Year);
            IEspecificacao<LinhasTerminais> especificacao = new EspecificacaoBase<LinhasTerminais>(specification);
            return especificacao;
        }

        public static IEspecificacao<LinhasTerminais> IdentificadorVeiculoIgual(string identificador)
        {
            // The null test runs first, so a row with no VeiculoChegada gives false instead of
            // reading identificador.
            Expression<Func<LinhasTerminais, bool>> specification = (x => x.VeiculoChegada != null &&
                x.VeiculoChegada.identificador == identificador                );
            IEspecificacao<LinhasTerminais> especificacao = new EspecificacaoBase<LinhasTerminais>(specification);
            return especificacao;
        }
    }
}
