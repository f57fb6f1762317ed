/*
 * Maps the tarefas table: a task for a team in a region, with start, sent and end times, counts,
 * total time and a closed flag. It follows the same layout as Demandas, but has an equipe instead
 * of service types and a responsible user. Its collections gather the apontamentos and photos
 * whose codigo_tarefa names it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("tarefas")]
    public partial class Tarefas
    {
        /// <summary>
        /// These are the values for tarefa_fechada: 1 means closed and 0 means open.
        /// </summary>
        public const int TAREFA_FECHADA_SIM = 1;
        public const int TAREFA_FECHADA_NAO = 0;

        [Key]
        public int codigo { get; set; }
        /// <summary>
        /// All six codes are non-nullable ints, so Entity Framework treats every navigation below
        /// as required.
        /// </summary>
        public int codigo_macro_setor { get; set; }
        public int codigo_setor { get; set; }
        public int codigo_regiao { get; set; }
        public int codigo_bairro { get; set; }
        public int codigo_fiscal { get; set; }
        public int codigo_equipe { get; set; }
        public DateTime? data_hora_inicio { get; set; }
        public DateTime? data_hora_enviado { get; set; }
        public DateTime? data_hora_fim { get; set; }
        public string mes { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Unlike on Demandas, qtd_apontamentos, qtd_fotos and tempo_total are non-nullable, so a
        /// task with no data reads as 0 rather than null.
        /// </summary>
        public int qtd_apontamentos { get; set; }
        public int qtd_fotos { get; set; }
        public int tempo_total { get; set; }
        public int tarefa_fechada { get; set; }
        public string dia_semana { get; set; }

        [ForeignKey("codigo_macro_setor")]
        public virtual SelverenMacroSetores MacroSetor { get; set; }

        [ForeignKey("codigo_setor")]
        public virtual SelverenSetores Setor { get; set; }

        [ForeignKey("codigo_regiao")]
        public virtual SelverenRegioes Regiao { get; set; }

        [ForeignKey("codigo_bairro")]
        public virtual SelverenBairros Bairro { get; set; }

        [ForeignKey("codigo_fiscal")]
        public virtual Fiscais Fiscal { get; set; }

        [ForeignKey("codigo_equipe")]
        public virtual SelverenEquipes Equipe { get; set; }

        /// <summary>
        /// TarefasApontamentosFotos carries both codigo_tarefa and codigo_apontamento_tarefa. So
        /// photos hang from a task directly here and also through each apontamento.
        /// </summary>
        public virtual ICollection<TarefasApontamentos> TarefasApontamentos { get; set; }

        public virtual ICollection<TarefasApontamentosFotos> TarefasApontamentosFotos { get; set; }
    }
}
