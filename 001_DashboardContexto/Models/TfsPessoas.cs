/*
 * Maps tfs_pessoas to an entity keyed by codigo with a name. Its two collections hold the
 * TfsPessoaSprint and TfsWorkitem rows whose codigopessoa refers to this person.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("tfs_pessoas")]
    public class TfsPessoas
    {
        [Key]
        public int codigo { get; set; }
        public string nome { get; set; }

        public virtual ICollection<TfsPessoaSprint> TfsPessoaSprints { get; set; }
        public virtual ICollection<TfsWorkitem> TfsWorkitems { get; set; }
        
    }
}
