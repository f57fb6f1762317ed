/*
 * Holds one chosen filter's operator, its two values and its BLOQUEADO flag.
 */
namespace Dashboard.Dominio.ViewModel
{
    public class FiltroSelecionado
    {
        public string OPERADOR { get; set; }
        public string VALOR1 { get; set; }
        public string VALOR2 { get; set; }
        public string BLOQUEADO { get; set; }
    }
}
