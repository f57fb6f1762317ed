/*
 * Holds one vehicle position reading (vehicle, driver, time, speed, coordinates, address) and sets
 * a geocoding flag whenever the address is assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Dashboard.Contexto.Models
{
    public class HistoricoFirebird
    {
        #region ATRIBUTOS

        private string _endereco;
        public int codigoveiculo { get; set; }
        public string veiculo { get; set; }
        public string endereco
        {
            get { return _endereco; }
            set
            {
                _endereco = value;
                // An address containing "Falha no Geocode" sets the flag to "F", and any other
                // text sets "T". A null address throws from Contains. A later direct set of
                // georeferenciado overrides the derived value.
                georeferenciado = value.Contains("Falha no Geocode") ? "F" : "T";
            }
        }
        public string motorista { get; set; }
        public DateTime datahora { get; set; }
        public int velocidade { get; set; }
        public int latitude { get; set; }
        public int longitude { get; set; }
        public string georeferenciado { get; set; }

        #endregion

    }
}
