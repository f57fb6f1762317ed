/*
 * Maps the selveren_sub_tipo_servico table as a code and description lookup.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("selveren_sub_tipo_servico")]
    public class SelverenSubTipoServico
    {
        [Key]
        public int codigo { get; set; }
        public string descricao { get; set; }

        /// <summary>
        /// Unlike the region and sector lookups, this one is referenced by Demandas and by the
        /// apontamento and photo rows of both Demandas and Tarefas, giving five inverse
        /// collections.
        /// </summary>
        public virtual ICollection<Demandas> Demandas { get; set; }
        public virtual ICollection<DemandasApontamentos> DemandasApontamentos { get; set; }
        public virtual ICollection<DemandasApontamentosFotos> DemandasApontamentosFotos { get; set; }
        public virtual ICollection<TarefasApontamentos> TarefasApontamentos { get; set; }
        public virtual ICollection<TarefasApontamentosFotos> TarefasApontamentosFotos { get; set; }
    }
}
