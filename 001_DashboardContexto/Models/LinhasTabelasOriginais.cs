/*
 * Maps linhas_tabelas_originais with the same column names as LinhasTabelas. The differences are
 * decimal trip counts and times, non-nullable end times, one child collection of
 * LinhasTerminaisOriginais, and a virtual Operacoes navigation. Code that moves data between the
 * two classes must handle each of these type differences.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("linhas_tabelas_originais")]
    public class LinhasTabelasOriginais
    {
        #region ATRIBUTOS

        [Key]
        public int codigo { get; set; }
        public Nullable<int> codigoempresa { get; set; }
        public Nullable<int> codigo_operacao { get; set; }
        public string identificador_linha { get; set; }
        public string identificador_tabela { get; set; }
        public string identificador_jornada { get; set; }
        public string descricao_linha { get; set; }
        public Nullable<DateTime> data_execucao { get; set; }
        public Nullable<DateTime> data_hora_ativacao { get; set; }
        /// <summary>
        /// viagens and the other trip and time figures below are decimal here where LinhasTabelas
        /// uses float, so values copied into LinhasTabelas need an explicit cast.
        /// </summary>
        public Nullable<decimal> viagens { get; set; }
        public string tipo_veiculo { get; set; }
        public Nullable<DateTime> data_hora_inicio { get; set; }
        public Nullable<int> codigo_linha { get; set; }
        public string carregado { get; set; }
        public string status_remocao { get; set; }
        /// <summary>
        /// These end times are non-nullable, so an unset value is DateTime.MinValue and a nullable
        /// source needs a fallback before assignment.
        /// </summary>
        public System.DateTime data_hora_fim_realizado { get; set; }
        public System.DateTime data_hora_fim_previsto { get; set; }
        public Nullable<int> tipo_fim_realizado { get; set; }
        public string atualizado { get; set; }
        public System.DateTime data_hora_insercao { get; set; }
        public System.DateTime datahora_ultimo_historico { get; set; }
        public Nullable<int> codigo_linha_integracao { get; set; }
        public string valido { get; set; }
        public string exportado { get; set; }
        public System.DateTime datahora_ultimo_historico_envio { get; set; }
        public Nullable<decimal> viagens_previstas_real { get; set; }
        public Nullable<decimal> viagens_realizadas { get; set; }
        public Nullable<decimal> viagens_naorealizadas { get; set; }
        public decimal tempo_real_previsto { get; set; }
        public decimal tempo_real_realizado { get; set; }
        public string status_viagem { get; set; }
        public string cancelado { get; set; }
        public string troca { get; set; }
        public string foi_substituido { get; set; }
        public string tem_pai { get; set; }
        public string finalizado { get; set; }

        #endregion

        #region RELACIONAMENTOS

        /// <summary>
        /// This collection pairs with LinhasTerminaisOriginais.LinhasTabelasOriginais through
        /// codigo_linhas_tabelas. It is null until EF loads it.
        /// </summary>
        public virtual ICollection<LinhasTerminaisOriginais> LinhasTerminaisOriginais { get; set; }

        /// <summary>
        /// Unlike LinhasTabelas.Operacao, this navigation is virtual, so EF proxies can lazy-load
        /// it.
        /// </summary>
        [ForeignKey("codigo_operacao")]
        public virtual Operacoes Operacoes { get; set; }

        #endregion

    }
}
