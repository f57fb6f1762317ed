/*
 * Maps tarefas_apontamentos_fotos: one photo with its date, position, address, url and closed
 * flag, linked to both its apontamento and its task.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("tarefas_apontamentos_fotos")]
    public partial class TarefasApontamentosFotos
    {
        public const int TAREFA_FECHADA_SIM = 1;
        public const int TAREFA_FECHADA_NAO = 0;

        [Key]
        public int codigo { get; set; }

        public DateTime data { get; set; }
        /// <summary>
        /// latitude and longitude are required here, whereas the apontamento and demanda rows allow
        /// null.
        /// </summary>
        public int latitude { get; set; }
        public int longitude { get; set; }
        public string endereco { get; set; }
        /// <summary>
        /// Both service codes are nullable, so the TipoServico and SubTipoServico navigations are
        /// optional for a photo, unlike on TarefasApontamentos.
        /// </summary>
        public int? codigo_tipo_servico { get; set; }
        public int? codigo_sub_tipo_servico { get; set; }
        public int codigo_apontamento_tarefa { get; set; }
        public int codigo_tarefa { get; set; }
        public string url { get; set; }
        public int tarefa_fechada { get; set; }

        [ForeignKey("codigo_tarefa")]
        public virtual Tarefas Tarefa { get; set; }

        [ForeignKey("codigo_apontamento_tarefa")]
        public virtual TarefasApontamentos TarefasApontamento { get; set; }

        [ForeignKey("codigo_tipo_servico")]
        public virtual SelverenTipoServico TipoServico { get; set; }

        [ForeignKey("codigo_sub_tipo_servico")]
        public virtual SelverenSubTipoServico SubTipoServico { get; set; }
    }
}
