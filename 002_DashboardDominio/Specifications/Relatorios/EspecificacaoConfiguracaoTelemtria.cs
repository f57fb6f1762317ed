/*
 * Supplies separate ConfiguracoesTelemetria filters: rows that have a codigo, active rows, and
 * rows of the listed companies.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoConfiguracaoTelemtria
    {
        public static IEspecificacao<ConfiguracoesTelemetria> CodigoNotNull()
        {
            return new EspecificacaoBase<ConfiguracoesTelemetria>(x => x.codigo != null);
        }
        public static IEspecificacao<ConfiguracoesTelemetria> Ativos()
        {
            // The value is lowered before the comparison, so "t" and "T" both count as active and
            // any other text does not.
            return new EspecificacaoBase<ConfiguracoesTelemetria>(x => x.ativo.ToLower().Equals("t"));
        }
        public static IEspecificacao<ConfiguracoesTelemetria> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<ConfiguracoesTelemetria>(x => empresas.Contains((int)x.codigoempresa));
        }
    }
}
