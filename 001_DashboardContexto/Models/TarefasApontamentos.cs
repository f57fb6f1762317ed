/*
 * Maps tarefas_apontamentos, where each row is one entry on a task. It holds its own location
 * codes, date, position, service types, photo count and closed flag. codigo_tarefa links it to the
 * parent Tarefas, whose TarefasApontamentos collection is the inverse. Its own collection holds
 * the photos that name it through codigo_apontamento_tarefa.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("tarefas_apontamentos")]
    public partial class TarefasApontamentos
    {
        /// <summary>
        /// These are the 1/0 values for tarefa_fechada, which is held on each apontamento as well
        /// as on the task.
        /// </summary>
        public const int TAREFA_FECHADA_SIM = 1;
        public const int TAREFA_FECHADA_NAO = 0;

        [Key]
        public int codigo { get; set; }

        public int codigo_tarefa { get; set; }
        /// <summary>
        /// The macro-sector, sector, region and neighbourhood codes are separate columns here. An
        /// apontamento can therefore hold values that differ from its task's.
        /// </summary>
        public int codigo_macro_setor { get; set; }
        public int codigo_setor { get; set; }
        public int codigo_regiao { get; set; }
        public int codigo_bairro { get; set; }
        public DateTime data { get; set; }
        public int? latitude { get; set; }
        public int? longitude { get; set; }
        public string endereco { get; set; }
        public string status { get; set; }
        /// <summary>
        /// The service codes are required ints here, while the photo rows allow them to be null.
        /// </summary>
        public int codigo_tipo_servico { get; set; }
        public int codigo_sub_tipo_servico { get; set; }
        public int qtd_fotos { get; set; }
        public int tarefa_fechada { get; set; }

        [ForeignKey("codigo_macro_setor")]
        public virtual SelverenMacroSetores MacroSetor { get; set; }

        [ForeignKey("codigo_setor")]
        public virtual SelverenSetores Setor { get; set; }

        [ForeignKey("codigo_regiao")]
        public virtual SelverenRegioes Regiao { get; set; }

        [ForeignKey("codigo_bairro")]
        public virtual SelverenBairros Bairro { get; set; }

        [ForeignKey("codigo_tipo_servico")]
        public virtual SelverenTipoServico TipoServico { get; set; }

        [ForeignKey("codigo_sub_tipo_servico")]
        public virtual SelverenSubTipoServico SubTipoServico { get; set; }

        [ForeignKey("codigo_tarefa")]
        public virtual Tarefas Tarefa { get; set; }

        public virtual ICollection<TarefasApontamentosFotos> TarefasApontamentosFotos { get; set; }
    }
}
