/*
 * Maps the tratamentoalarmeoperacao table as a two-column lookup: an integer key codigo and a
 * descricao.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("tratamentoalarmeoperacao")]
    public class TratamentoAlarmeOperacao
    {
        [Key]
        public int codigo { get; set; }
        public string descricao { get; set; }

    }
}
