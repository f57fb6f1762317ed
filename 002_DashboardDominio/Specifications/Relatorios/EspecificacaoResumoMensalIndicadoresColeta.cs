/*
 * Filters over monthly collection summaries: by non-null macro sector, by a list of macro sectors,
 * and by a month window counted back from a chosen month.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoResumoMensalIndicadoresColeta
    {
        public static IEspecificacao<ResumoMensalIndicadoresColeta> MacroSetorNotNull()
        {
            return new EspecificacaoBase<ResumoMensalIndicadoresColeta>(x => x.macro_setor != null);
        }

        public static IEspecificacao<ResumoMensalIndicadoresColeta> ListaMacroSetores(List<string> macroSetores)
        {
            // Stored names are trimmed and lowercased before lookup, so list entries must already
            // be lowercase and trimmed.
            return new EspecificacaoBase<ResumoMensalIndicadoresColeta>(x => macroSetores.Contains(x.macro_setor.Trim().ToLower()));
        }

        /// <summary>
        /// Mesanno is "month/year" in numbers. The window covers the selected month plus
        /// mesesHistorico earlier months, inclusive. Zero or a negative count keeps only the
        /// selected month.
        /// </summary>
        public static IEspecificacao<ResumoMensalIndicadoresColeta> SetoresEntreMeses(string mesAno, int mesesHistorico)
        {

            var vetor = mesAno.Split('/');
            int mesSelecionado = Convert.ToInt32(vetor[0]);
            int anoSelecionado = Convert.ToInt32(vetor[1]);

            int mesFinal = mesSelecionado;
            int anoFinal = anoSelecionado;

            // Steps back one month per iteration and wraps to month 12 of the previous year. Month
            // 2 with 3 months of history ends at month 11 of the prior year.
            while(mesesHistorico > 0)
            {
                mesesHistorico--;
                if ((--mesFinal).Equals(0))
                {
                    mesFinal = 12;
                    anoFinal--;
                }
            }

            // Within one year a simple month range works. Across years the comparison is
            // lexicographic: for the example above it keeps months 11 and 12 of the earlier year
            // and months 1 and 2 of the selected year.
            if (anoSelecionado.Equals(anoFinal))
                return new EspecificacaoBase<ResumoMensalIndicadoresColeta>(x =>
                    x.mes <= mesSelecionado && x.ano <= anoSelecionado &&
                    x.mes >= mesFinal && x.ano >= anoFinal);
            else
                return new EspecificacaoBase<ResumoMensalIndicadoresColeta>(x =>
                    (x.ano < anoSelecionado || x.ano == anoSelecionado && x.mes <= mesSelecionado) &&
                    (x.ano > anoFinal || x.ano == anoFinal && x.mes >= mesFinal));
        }

    }
}
