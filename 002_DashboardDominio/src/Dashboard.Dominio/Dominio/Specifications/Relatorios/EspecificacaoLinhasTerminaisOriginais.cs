/*
 * Filters over LinhasTerminaisOriginais rows, each factory returning its own EspecificacaoBase
 * predicate. The filters cover a present arrival vehicle and the company taken from the related
 * LinhasTabelasOriginais. Others test the expected arrival against today, a given day or an
 * inclusive range, and match the terminal identifier or a list of line identifiers.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoLinhasTerminaisOriginais
    {
        public static IEspecificacao<LinhasTerminaisOriginais> ContemVeiculo()
        {
            return new EspecificacaoBase<LinhasTerminaisOriginais>(x => x.codigo_veiculo_chegada != null);
        }

        public static IEspecificacao<LinhasTerminaisOriginais> ListaEmpresas(List<int> empresas)
        {
            // Tests the navigation for null first, so rows without a related
            // LinhasTabelasOriginais are dropped rather than read.
            return new EspecificacaoBase<LinhasTerminaisOriginais>(x => x.LinhasTabelasOriginais != null && empresas.Contains(x.LinhasTabelasOriginais.codigoempresa));
        }

        public static IEspecificacao<LinhasTerminaisOriginais> PrevistaChegadaHoje()
        {
            // The clock is read once, so the predicate keeps that calendar day. Only day, month
            // and year are compared, not the time.
            var hoje = DateTime.Now;
            return new EspecificacaoBase<LinhasTerminaisOriginais>(x => x.hora_prevista_chegada.Day.Equals(hoje.Day) && x.hora_prevista_chegada.Month.Equals(hoje.Month) && x.hora_prevista_chegada.Year.Equals(hoje.Year));
        }

        public static IEspecificacao<LinhasTerminaisOriginais> PrevistaChegadaIgual(DateTime data)
        {
            return new EspecificacaoBase<LinhasTerminaisOriginais>(x => x.hora_prevista_chegada.Day.Equals(data.Day) && x.hora_prevista_chegada.Month.Equals(data.Month) && x.hora_prevista_chegada.Year.Equals(data.Year));
        }

        public static IEspecificacao<LinhasTerminaisOriginais> PrevistaChegadaEntre(DateTime dataInicio, DateTime dataFim)
        {
            return new EspecificacaoBase<LinhasTerminaisOriginais>(x => x.hora_prevista_chegada >= dataInicio && x.hora_prevista_chegada <= dataFim);
        }

        public static IEspecificacao<LinhasTerminaisOriginais> TerminalIgual(string terminal)
        {
            // Compares the identifier as given, with no trimming or case folding.
            return new EspecificacaoBase<LinhasTerminaisOriginais>(x => x.identificador_terminal.Equals(terminal));
        }

        /// <summary>
        /// The parameter named terminal holds line identifiers, which are matched against
        /// identificador_linha.
        /// </summary>
        public static IEspecificacao<LinhasTerminaisOriginais> ListaLinhas(List<string> terminal)
        {
            return new EspecificacaoBase<LinhasTerminaisOriginais>(x => terminal.Contains(x.identificador_linha));
        }
    }
}
