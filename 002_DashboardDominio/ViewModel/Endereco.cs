/*
 * Holds a postal address and formats it as text, either in a short form that skips empty parts or
 * in a fixed six-part string that also includes the postal code.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Dashboard.Dominio.ViewModel
{
    public class Endereco
    {
        public string Rua { get; set; }
        public string Numero { get; set; }
        public string Cep { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Bairro { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Mostra o endereço !Apenas Completo!
        /// </summary>
        /// <returns>Endereco (rua, número, bairro, cidade - estado)</returns>
        public override string ToString()
        {
            StringBuilder endereco = new StringBuilder();
            // The pattern removes each non-digit together with the digits that follow it, keeping
            // only the leading digits of Numero: "123A" becomes "123", "12-3" becomes "12", and
            // "A12" becomes empty.
            Regex rg = new Regex("[\\D][\\d]*");
            if (!string.IsNullOrEmpty(Rua))
                endereco.Append(Rua);
            if (!string.IsNullOrEmpty(Numero))
                endereco.Append(", " + rg.Replace(Numero, ""));
            if (!string.IsNullOrEmpty(Bairro))
                endereco.Append(", " + Bairro);
            if (!string.IsNullOrEmpty(Cidade))
                endereco.Append(", " + Cidade);
            if (!string.IsNullOrEmpty(Estado))
                endereco.Append(" - " + Estado);
            return endereco.ToString();
        }
        public string EnderecoCompleto
        {
            get
            {
                // All six parts are always written, empty ones included, and Numero is not
                // filtered: Rua "X" and Numero "10" with everything else empty gives "X, 10 - ,  -
                // , ".
                return string.Format("{0}, {1} - {2}, {3} - {4}, {5}", Rua, Numero, Bairro, Cidade, Estado, Cep);
            }
        }

        public string Descricao { get; set; }
    }
}
