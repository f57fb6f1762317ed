/*
 * Predicate factories over VeiculosUltimaParada that each return a single condition wrapped in
 * EspecificacaoBase, for callers to join and hand to a repository. They cover the reference code
 * codigoclientereferencia, the company codigoempresa, the vehicle code codigoveiculo and the stop
 * time datahora. Reference and vehicle codes each get the same set of forms: equal, different,
 * greater, less, between with both ends excluded, and membership in a list of strings. Every
 * argument is captured when the factory is called, so a returned specification keeps those values
 * for as long as it is reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Dashboard.Dominio.Interfaces;
using Dashboard.Contexto.Models;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoVeiculoUltimaParada
    {
        /// <summary>
        /// Only ListaReferencias carries its own null test on codigoclientereferencia; the equal,
        /// different, greater, less and between forms do not, so this is the factory to combine
        /// when rows without a reference must be left out.
        /// </summary>
        public static IEspecificacao<VeiculosUltimaParada> RefNotNull()
        {
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoclientereferencia != null);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }

        // filtro lista empresas
        public static IEspecificacao<VeiculosUltimaParada> ListaEmpresas(List<int> empresas)
        {
            // codigoempresa is cast to int before the lookup; an empty list matches no row at all.
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => empresas.Contains((int)x.codigoempresa));
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }

        //filtro Ref Igual
        public static IEspecificacao<VeiculosUltimaParada> ReferenciaIgual(int idReferencia)
        {
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoclientereferencia == idReferencia);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        //filtro Ref Diferente
        public static IEspecificacao<VeiculosUltimaParada> ReferenciaDiferente(int idReferencia)
        {
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoclientereferencia != idReferencia);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        //filtro Ref maior
        public static IEspecificacao<VeiculosUltimaParada> ReferenciaMaior(int idReferencia)
        {
            // Strictly greater: a row whose reference equals idReferencia is not included.
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoclientereferencia > idReferencia);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        //filtro Ref menor
        public static IEspecificacao<VeiculosUltimaParada> ReferenciaMenor(int idReferencia)
        {
            // Strictly less: a row whose reference equals idReferencia is not included.
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoclientereferencia < idReferencia);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        //filtro Ref entre
        public static IEspecificacao<VeiculosUltimaParada> ReferenciaEntre(int idReferencia, int idReferencia2)
        {
            // Both bounds are exclusive: idReferencia 10 and idReferencia2 20 match 11 to 19. If
            // idReferencia2 is not at least two above idReferencia, nothing can match.
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoclientereferencia > idReferencia && x.codigoclientereferencia < idReferencia2);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        //filtro lista Ref
        public static IEspecificacao<VeiculosUltimaParada> ListaReferencias(List<string> referencias)
        {
            // Compares the code's text form with the strings in the list, so entries must be plain
            // decimal numbers: "42" matches 42, while "042" or " 42" do not.
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoclientereferencia != null && referencias.Contains(x.codigoclientereferencia.ToString()));
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }

        // filtro Veiculo
        public static IEspecificacao<VeiculosUltimaParada> VeiculoIgual(int idVeiculo)
        {
            // The vehicle filters below mirror the reference filters but work on codigoveiculo,
            // with the same strict comparisons.
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoveiculo == idVeiculo);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        // filtro veiculo diferente
        public static IEspecificacao<VeiculosUltimaParada> VeiculoDiferente(int idVeiculo)
        {
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoveiculo != idVeiculo);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        //filtro veiculo maior
        public static IEspecificacao<VeiculosUltimaParada> VeiculoMaior(int idVeiculo)
        {
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoveiculo > idVeiculo);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        //filtro veiculo menor
        public static IEspecificacao<VeiculosUltimaParada> VeiculoMenor(int idVeiculo)
        {
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoveiculo < idVeiculo);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        //filtro veiculo entre
        public static IEspecificacao<VeiculosUltimaParada> VeiculoEntre(int idVeiculo, int idVeiculo2)
        {
            // Exclusive range: idVeiculo 5 and idVeiculo2 9 match vehicles 6, 7 and 8 only.
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.codigoveiculo > idVeiculo && x.codigoveiculo < idVeiculo2);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
        //filtro lista veiculos
        public static IEspecificacao<VeiculosUltimaParada> ListaVeiculos(List<string> idVeiculos)
        {
            // Matches through codigoveiculo.ToString(), so list entries must be written exactly as
            // that text; an empty list matches nothing.
            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => idVeiculos.Contains(x.codigoveiculo.ToString()));
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }

        // filtro Parado há mais de horas
        public static IEspecificacao<VeiculosUltimaParada> HorasMaior(int horas)
        {
            // The cutoff is the local time now minus horas, worked out once when the factory runs:
            // with horas 3 at 15:00 the cutoff is 12:00, and only vehicles whose last datahora is
            // before 12:00 match. A negative horas moves the cutoff into the future.
            DateTime dataHoraParado = DateTime.Now.AddHours(horas * -1);

            Expression<Func<VeiculosUltimaParada, bool>> specification = (x => x.datahora < dataHoraParado);
            IEspecificacao<VeiculosUltimaParada> especificacao = new EspecificacaoBase<VeiculosUltimaParada>(specification);
            return especificacao;
        }
    }
}
