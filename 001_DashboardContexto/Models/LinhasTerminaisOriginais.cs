/*
 * Maps linhas_terminais_originais, a copy-shaped counterpart of LinhasTerminais that is keyed by
 * codigo alone. Its rows link optionally to LinhasTabelasOriginais, a vehicle and an operation.
 * Several numeric columns of LinhasTerminais are strings here, and the consumo columns are absent.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("linhas_terminais_originais")]
    public class LinhasTerminaisOriginais
    {
        #region ATRIBUTOS

        /// <summary>
        /// A single key, unlike the codigo and codigo_pai pair in LinhasTerminais, so codigo alone
        /// must be unique in this table.
        /// </summary>
        [Key]
        public int codigo { get; set; }
        public string descricao_linha { get; set; }
        public Nullable<int> codigo_linhas_tabelas { get; set; }
        public Nullable<System.DateTime> hora_prevista_chegada { get; set; }
        public Nullable<System.DateTime> hora_prevista_saida { get; set; }
        public Nullable<System.DateTime> hora_realizada_chegada { get; set; }
        public Nullable<System.DateTime> hora_realizada_saida { get; set; }
        public string excluido_operador { get; set; }
        public string descricao_terminal { get; set; }
        public string terminal_vigente { get; set; }
        public string identificador_terminal { get; set; }
        public string identificador_proximo_terminal { get; set; }
        /// <summary>
        /// codigo_grupo_entidade is a string here but a nullable int in LinhasTerminais, so moving
        /// values across needs parsing, and non-numeric text fails to convert.
        /// </summary>
        public string codigo_grupo_entidade { get; set; }
        public string identificador_itinerario { get; set; }
        public string chegada_atrasada { get; set; }
        public string chegada_adiantada { get; set; }
        /// <summary>
        /// diferenca_chegada and diferenca_saida are strings here and non-nullable ints in
        /// LinhasTerminais. For example, "15" parses to 15, while null or empty text needs an
        /// explicit fallback such as 0.
        /// </summary>
        public string diferenca_chegada { get; set; }
        public string saida_atrasada { get; set; }
        public string saida_adiantada { get; set; }
        public string diferenca_saida { get; set; }
        public string chegada_anulada { get; set; }
        public string saida_anulada { get; set; }
        public Nullable<int> linha_tabela_origem { get; set; }
        public string chegada_veiculo { get; set; }
        public string saida_veiculo { get; set; }
        public string chegada_reprocesso { get; set; }
        public string saida_reprocesso { get; set; }
        public string chegada_suprimida { get; set; }
        public string saida_suprimida { get; set; }
        public string chegada_quebra_planejamento { get; set; }
        public string saida_quebra_planejamento { get; set; }
        public string chegada_atraso_operacao { get; set; }
        public string saida_atraso_operacao { get; set; }
        public Nullable<decimal> velocidade_media { get; set; }
        public Nullable<int> distancia_enlace { get; set; }
        public Nullable<int> horimetro { get; set; }
        public Nullable<int> hodometro { get; set; }
        public Nullable<int> codigo_veiculo_chegada { get; set; }
        public Nullable<int> codigo_linha { get; set; }
        public Nullable<int> codigo_linha_integracao { get; set; }
        public string identificador_linha { get; set; }
        public string terminal_avulso { get; set; }
        public Nullable<int> codigo_operacao { get; set; }
        public Nullable<int> codigo_grupo_linha { get; set; }
        public string desvio { get; set; }
        public string exportado { get; set; }

        #endregion

        #region RELACIONAMENTOS

        /// <summary>
        /// Optional arriving-vehicle link through the nullable codigo_veiculo_chegada.
        /// </summary>
        [ForeignKey("codigo_veiculo_chegada")]
        public virtual Veiculos Veiculos { get; set; }

        /// <summary>
        /// Pairs with LinhasTabelasOriginais.LinhasTerminaisOriginais.
        /// </summary>
        [ForeignKey("codigo_linhas_tabelas")]
        public virtual LinhasTabelasOriginais LinhasTabelasOriginais { get; set; }

        /// <summary>
        /// Optional, because codigo_operacao is nullable. Being virtual, it can be lazy-loaded.
        /// </summary>
        [ForeignKey("codigo_operacao")]
        public virtual Operacoes Operacoes { get; set; }

        #endregion

    }
}
