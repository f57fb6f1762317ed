/*
 * Maps the fiscais table to an Entity Framework entity keyed by codigo, with optional company and
 * user-type codes. The three virtual collections hold the Demandas, DemandasApontamentos and
 * Tarefas rows that refer to this record.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("fiscais")]
    public class Fiscais
    {
        [Key]
        public int codigo { get; set; }
        public string nome { get; set; }
        public int? codigoempresa { get; set; }
        public int? codigotipousuario { get; set; }
        public string email { get; set; }


        public virtual ICollection<Demandas> Demandas { get; set; }
        public virtual ICollection<DemandasApontamentos> DemandasApontamentos { get; set; }
        public virtual ICollection<Tarefas> Tarefas { get; set; }

    }
}
