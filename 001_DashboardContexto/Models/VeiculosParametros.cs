/*
 * Maps veiculos_parametros with codigo_veiculo as the primary key, so each vehicle has at most one
 * row holding five integer giro values.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("veiculos_parametros")]
    public class VeiculosParametros
    {
        [Key]
        public int codigo_veiculo { get; set; }
        public int giro1 { get; set; }
        public int giro2 { get; set; }
        public int giro3 { get; set; }
        public int giro4 { get; set; }
        public int giro5 { get; set; }
    }
}
