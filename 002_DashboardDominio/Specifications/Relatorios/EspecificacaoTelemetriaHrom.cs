/*
 * Static factories that wrap lambdas over TelemetriaHrom records in EspecificacaoBase instances
 * and return them as IEspecificacao. They filter by company, inclusive time window, operation
 * code, vehicle and driver. ListaMotoristas is the only method that does work before building its
 * predicate: it turns pipe-separated driver descriptors into two lookup lists of composite keys.
 */
namespace Dashboard.Dominio.Specifications.Relatorios
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Contexto.Models;
    using Interfaces;

    public class EspecificacaoTelemetriaHrom
    {

        public static IEspecificacao<TelemetriaHrom> MotoristaNotNull()
        {
            return new EspecificacaoBase<TelemetriaHrom>(x => x.Motorista != null);
        }
        /// <summary>
        /// The null check comes first, so the predicate does not read matricula from an absent
        /// Motorista.
        /// </summary>
        public static IEspecificacao<TelemetriaHrom> MotoristaPorMatriculaNotNull(List<string> matriculas) => new EspecificacaoBase<TelemetriaHrom>(x => x.Motorista != null && matriculas.Contains(x.Motorista.matricula));
        public static IEspecificacao<TelemetriaHrom> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<TelemetriaHrom>(x => empresas.Contains((int)x.codigoempresa));
        }

        public static IEspecificacao<TelemetriaHrom> DataEntre(DateTime dataInicio, DateTime dataFim)
        {
            return new EspecificacaoBase<TelemetriaHrom>(x => x.datahora >= dataInicio && x.datahora <= dataFim);
        }

        public static IEspecificacao<TelemetriaHrom> OperacaoIgual(int operacao)
        {
            return new EspecificacaoBase<TelemetriaHrom>(x => x.codigo_operacao.Equals(operacao));
        }
        public static IEspecificacao<TelemetriaHrom> ListaMotoristas(List<string> motoristas)
        {
            var listaRFID = new List<string>();
            var listaMatricula = new List<string>();
            foreach (var motorista in motoristas)
            {
                // Each entry must have at least three pipe-separated parts, or indexing mot[2]
                // throws. For example, "A1|42|7" yields "A1*7" and "000042*7".
                var mot = motorista.Split('|');
                listaRFID.Add(mot[0] + "*" + mot[2]);
                // PadLeft only pads values shorter than six characters; longer values are kept as
                // they are.
                listaMatricula.Add(mot[1].PadLeft(6, '0') + "*" + mot[2]);
            }
            // Both lists are checked against the same codigo_motorista key, so a record matches if
            // its code equals either the first field or the zero-padded second field for that
            // company.
            var spec = new EspecificacaoBase<TelemetriaHrom>(x => listaRFID.Contains(x.codigo_motorista + "*" + x.codigoempresa.ToString()) || listaMatricula.Contains(x.codigo_motorista + "*" + x.codigoempresa.ToString()));
            return spec;
        }

        public static IEspecificacao<TelemetriaHrom> ListaMotoristasVeiculos(List<string> veiculos)
        {
            // Vehicle codes are compared as text, so entries must match the ToString form of
            // codigo_veiculo exactly.
            return new EspecificacaoBase<TelemetriaHrom>(x => veiculos.Contains(x.codigo_veiculo.ToString()));
        }
    }
}
