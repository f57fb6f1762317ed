/*
 * Predicate factories over TelemetriaRo records, each wrapping a lambda in EspecificacaoBase for
 * use in repository queries. They filter on vehicle presence, timestamp and vehicle identificador.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using System;
using System.Linq.Expressions;

namespace Dashboard.Dominio.Specifications.Integrador
{
    public class EspecificacaoTelemetriaRo
    {
        public static IEspecificacao<TelemetriaRo> VeiculosNotNull()
        {
            Expression<Func<TelemetriaRo, bool>> specification = (x => x.Veiculo != null);
            IEspecificacao<TelemetriaRo> especificacao = new EspecificacaoBase<TelemetriaRo>(specification);
            return especificacao;
        }
        public static IEspecificacao<TelemetriaRo> DataIgual(DateTime data)
        {
            // This is an exact match on the full datetime, time included, so a record matches only
            // when datahora equals data to the tick, unlike the day-only DataIgual factories for
            // LinhasTerminais and LoginMotoristas.
            Expression<Func<TelemetriaRo, bool>> specification = (x => x.datahora == data);
            IEspecificacao<TelemetriaRo> especificacao = new EspecificacaoBase<TelemetriaRo>(specification);
            return especificacao;
        }
        public static IEspecificacao<TelemetriaRo> IdentificadorVeiculoIgual(string identificador)
        {
            // Reads Veiculo.identificador without testing Veiculo first; rows with no vehicle are
            // excluded only when VeiculosNotNull is combined in.
            Expression<Func<TelemetriaRo, bool>> specification = (x => x.Veiculo.identificador.Equals(identificador));
            IEspecificacao<TelemetriaRo> especificacao = new EspecificacaoBase<TelemetriaRo>(specification);
            return especificacao;
        }
    }
}
