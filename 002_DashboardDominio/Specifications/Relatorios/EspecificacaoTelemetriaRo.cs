/*
 * Supplies filter conditions for TelemetriaRo records, each wrapping one lambda in an
 * EspecificacaoBase. The conditions are linked vehicle present, company list, inclusive time
 * window, operation code and vehicle list.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoTelemetriaRo
    {
        public static IEspecificacao<TelemetriaRo> VeiculosNotNull()
        {
            return new EspecificacaoBase<TelemetriaRo>(x => x.Veiculo != null);
        }

        public static IEspecificacao<TelemetriaRo> ListaEmpresas(List<int> empresas)
        {
            // codigoempresa is cast to int for the lookup, and an empty list matches no record.
            return new EspecificacaoBase<TelemetriaRo>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<TelemetriaRo> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            // Both bounds are inclusive, so a record at exactly dataInicio or dataFim is kept.
            return new EspecificacaoBase<TelemetriaRo>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<TelemetriaRo> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<TelemetriaRo>(x => x.codigo_operacao.Equals(operacao));
        }

        public static IEspecificacao<TelemetriaRo> ListaVeiculos(List<string> veiculos)
        {
            // Codes are compared as text; the entry "125" matches codigo_veiculo 125.
            return new EspecificacaoBase<TelemetriaRo>(x => veiculos.Contains(x.codigo_veiculo.ToString()));
        }

        
    }
}
