/*
 * Maps the selveren_equipes lookup table, keyed by codigo with a descricao, and exposes the
 * Tarefas rows that reference each entry.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("selveren_equipes")]
    public class SelverenEquipes
    {
        [Key]
        public int codigo { get; set; }
        public string descricao { get; set; }
        
        public virtual ICollection<Tarefas> Tarefas { get; set; }
    }
}
