/*
 * Supplies filter conditions for TelemetriaHro records: linked vehicle present, company list,
 * inclusive time window, operation code, vehicle codes as text, and exclusion of one exact
 * timestamp. Each factory wraps a single lambda in an EspecificacaoBase.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoTelemetriaHro
    {
        public static IEspecificacao<TelemetriaHro> VeiculosNotNull()
        {
            return new EspecificacaoBase<TelemetriaHro>(x => x.Veiculo != null);
        }

        public static IEspecificacao<TelemetriaHro> ListaEmpresas(List<int> empresas)
        {
            // codigoempresa is cast to int for the lookup, and an empty list matches nothing.
            return new EspecificacaoBase<TelemetriaHro>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<TelemetriaHro> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            // Both bounds are inclusive.
            return new EspecificacaoBase<TelemetriaHro>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<TelemetriaHro> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<TelemetriaHro>(x => x.codigo_operacao.Equals(operacao));
        }

        public static IEspecificacao<TelemetriaHro> ListaVeiculos(List<string> veiculos)
        {
            // Vehicle codes are matched as strings, so "125" matches code 125.
            return new EspecificacaoBase<TelemetriaHro>(x => veiculos.Contains(x.codigo_veiculo.ToString()));
        }

        public static IEspecificacao<TelemetriaHro> DataNot(DateTime data)
        {
            // Drops only records whose datahora equals data exactly, down to the tick. A record
            // one second apart is kept.
            return new EspecificacaoBase<TelemetriaHro>(x => x.datahora != data);
        }
    }
}
