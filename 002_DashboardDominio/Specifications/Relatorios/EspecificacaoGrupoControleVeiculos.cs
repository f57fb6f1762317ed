/*
 * Filters GruposControleVeiculos by whether a codigo is present, by company, by operation code,
 * and by the identificador of the linked Veiculos record.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoGrupoControleVeiculos
    {
        public static IEspecificacao<GruposControleVeiculos> CodigoNotNull()
        {
            return new EspecificacaoBase<GruposControleVeiculos>(x => x.codigo != null);
        }
        public static IEspecificacao<GruposControleVeiculos> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<GruposControleVeiculos>(x => empresas.Contains((int)x.codigoempresa));
        }
        public static IEspecificacao<GruposControleVeiculos> ListaOperacoes(List<string> operacoes)
        {
            // codigooperacao is turned into text before the lookup, so the list must hold codes as
            // ToString renders them, for example "12" for 12.
            return new EspecificacaoBase<GruposControleVeiculos>(x => operacoes.Contains(x.codigooperacao.ToString()));
        }
        public static IEspecificacao<GruposControleVeiculos> VeiculosGiseyes(List<string> identificacaoVeiculosVinculacaoGis)
        {
            // Reads identificador through the Veiculos navigation of each group row.
            return new EspecificacaoBase<GruposControleVeiculos>(x => identificacaoVeiculosVinculacaoGis.Contains(x.Veiculos.identificador));
        }
    }
}
