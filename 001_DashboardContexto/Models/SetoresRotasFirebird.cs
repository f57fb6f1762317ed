/*
 * Plain code and description holder with no mapping attributes.
 */
namespace Dashboard.Contexto.Models
{
    public class SetoresRotasFirebird
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; }
    }
}
