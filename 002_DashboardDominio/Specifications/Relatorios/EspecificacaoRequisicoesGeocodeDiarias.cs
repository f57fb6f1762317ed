/*
 * Matches RequisicoesGeocodeDiarias whose dia equals the given DateTime exactly, including the
 * time of day.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    class EspecificacaoRequisicoesGeocodeDiarias
    {
        public static IEspecificacao<RequisicoesGeocodeDiarias> RqueisicaoPorData(DateTime data)
        {
            return new EspecificacaoBase<RequisicoesGeocodeDiarias>(x => x.dia.Equals(data));
        }
    }
}
