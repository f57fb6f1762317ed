/*
 * Plain class with no mapping attributes, carrying a code, a description and an identifier.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    
    public class VeiculosFirebird
    {
        public int codigo { get; set; }
        public string Descricao { get; set; }
        public string Identificador { get; set; }
    }
}
