/*
 * Static factories that each build one filter over a LinhasTerminais record, sometimes through its
 * linked LinhasTabelas, and return it as an IEspecificacao wrapped in EspecificacaoBase. The class
 * keeps no state. Each lambda captures only the arguments it was given, and in DataMaior also the
 * moment of construction, so every call yields an independent filter.
 */
using System;
using System.Collections.Generic;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoLinhasTerminais
    {
        public static IEspecificacao<LinhasTerminais> CodigoLinhaTabelaNotNull()
        {
            return new EspecificacaoBase<LinhasTerminais>(lt => lt.LinhasTabelas != null);
        }

        public static IEspecificacao<LinhasTerminais> CodigoVeiculoChegadaNotNull()
        {
            return new EspecificacaoBase<LinhasTerminais>(lt => lt.codigo_veiculo_chegada != null);
        }

        public static IEspecificacao<LinhasTerminais> LinhasIniciadas()
        {
            // A started line needs its LinhasTabelas present and an activation timestamp set. The
            // null check comes first so the second test never reads through a missing link.
            return new EspecificacaoBase<LinhasTerminais>(lt => lt.LinhasTabelas != null
                                                                && lt.LinhasTabelas.data_hora_ativacao != null);
        }

        public static IEspecificacao<LinhasTerminais> ListaEmpresas(List<int> empresas)
        {
            return new EspecificacaoBase<LinhasTerminais>(lt => lt.LinhasTabelas != null
                                                                && empresas.Contains((int) lt.LinhasTabelas.codigoempresa));
        }

        /// <summary>
        /// Vehicle codes are compared as text, so the list must hold exact string forms: "105"
        /// matches code 105, but "0105" does not.
        /// </summary>
        public static IEspecificacao<LinhasTerminais> ListaVeiculos(List<string> veiculos)
        {
            return new EspecificacaoBase<LinhasTerminais>(lt => veiculos.Contains(lt.codigo_veiculo_chegada.ToString()));
        }

        public static IEspecificacao<LinhasTerminais> ListaFCVs(List<string> fcvs)
        {
            return new EspecificacaoBase<LinhasTerminais>(
                lt => fcvs.Contains(lt.codigo_linhas_tabelas.ToString()));
        }

        public static IEspecificacao<LinhasTerminais> ListaTerminais(List<string> terminais)
        {
            return new EspecificacaoBase<LinhasTerminais>(
                lt => terminais.Contains(lt.identificador_terminal));
        }

        public static IEspecificacao<LinhasTerminais> DataEntre(DateTime inicio, DateTime fim)
        {
            // Both bounds are widened by one minute and kept inclusive. Inicio 08:00 and fim 09:00
            // accept arrivals from 07:59 through 09:01.
            inicio = inicio.AddMinutes(-1);
            fim = fim.AddMinutes(1);
            return new EspecificacaoBase<LinhasTerminais>(
                lt => lt.hora_realizada_chegada >= inicio && lt.hora_realizada_chegada <= fim);
        }

        /// <summary>
        /// Predicted arrival must fall between data and the current time, and the execution date
        /// between the day of data and today. The upper time bound DateTime.Now is read when the
        /// filter is evaluated, while dataFinal is fixed when it is built.
        /// </summary>
        public static IEspecificacao<LinhasTerminais> DataMaior(DateTime data)
        {
            // Dropping the time keeps execution dates stored at midnight on the starting day
            // inside the range.
            var dataInicial = data.Date;
            var dataFinal = DateTime.Now.Date;
            return new EspecificacaoBase<LinhasTerminais>(
                lt => lt.hora_prevista_chegada >= data && lt.hora_prevista_chegada <= DateTime.Now
                      && lt.LinhasTabelas.data_execucao >= dataInicial && lt.LinhasTabelas.data_execucao <= dataFinal);
        }

        /// <summary>
        /// Same lower bounds as DataMaior, but with no upper limit.
        /// </summary>
        public static IEspecificacao<LinhasTerminais> DataSuperior(DateTime data)
        {
            var dataInicial = data.Date;
            return new EspecificacaoBase<LinhasTerminais>(
                lt => lt.hora_prevista_chegada >= data && lt.LinhasTabelas.data_execucao >= dataInicial);
        }

        /// <summary>
        /// Each of the seven flags and the line's cancelado must equal "F" exactly. The comparison
        /// is case-sensitive, unlike the lowercased check in EspecificacaoOperacao.Ativos.
        /// </summary>
        public static IEspecificacao<LinhasTerminais> LinhasIniciadasNaoCanceladas()
        {
            return new EspecificacaoBase<LinhasTerminais>(lt => lt.LinhasTabelas != null
                                                                && lt.saida_anulada.Equals("F")
                                                                && lt.chegada_anulada.Equals("F")
                                                                && lt.excluido_operador.Equals("F")
                                                                && lt.chegada_quebra_planejamento.Equals("F")
                                                                && lt.saida_quebra_planejamento.Equals("F")
                                                                && lt.chegada_suprimida.Equals("F")
                                                                && lt.saida_suprimida.Equals("F")
                                                                && lt.LinhasTabelas.cancelado.Equals("F")
                                                                && lt.LinhasTabelas.data_hora_ativacao != null);
        }
    }
}
