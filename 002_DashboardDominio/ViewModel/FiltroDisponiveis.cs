/*
 * Describes one filter a user can choose: its field, display name and type, plus optional filter
 * and operator settings.
 */
using System.Web;

namespace Dashboard.Dominio.ViewModel
{
    public class FiltroDisponivel
    {
        public FiltroDisponivel(string campo, string nomeAmigavel, string tipo, string filtrar=null, string operadores=null)
        {
            CAMPO = campo;
            NOMEAMIGAVEL = nomeAmigavel;
            TIPO = tipo;
            FILTRAR = filtrar;
            OPERADORES = operadores;
        }
        public FiltroDisponivel(){}
        public string CAMPO { get; set; }
        private string _nomeAmigavel { get; set; }
        public string NOMEAMIGAVEL
        {
            // The name is stored raw and HTML-encoded on every read, so "A&B" is returned, and
            // serialized, as "A&amp;B".
            get { return HttpUtility.HtmlEncode(_nomeAmigavel); }
            set { _nomeAmigavel = value; }
        }
        public string TIPO { get; set; }
        public string FILTRAR { get; set; }
        public string OPERADORES { get; set; }
    }
}
