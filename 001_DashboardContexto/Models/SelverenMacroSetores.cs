/*
 * Maps the selveren_macro_setores lookup table, an integer key codigo with a descricao, and
 * exposes the Demandas, Tarefas and TarefasApontamentos rows that reference each entry.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("selveren_macro_setores")]
    public class SelverenMacroSetores
    {
        [Key]
        public int codigo { get; set; }
        public string descricao { get; set; }

        /// <summary>
        /// Inverse navigations only; the foreign key columns sit on the dependent entity types.
        /// </summary>
        public virtual ICollection<Demandas> Demandas { get; set; }
        public virtual ICollection<Tarefas> Tarefas { get; set; }
        public virtual ICollection<TarefasApontamentos> TarefasApontamentos { get; set; }
    }
}
