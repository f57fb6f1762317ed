/*
 * A code and description pair, both strings, with no table or key attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    public class TabelaSelectGenerico
    {
        public string codigo { get; set; }
        public string descricao { get; set; }
    }
}
