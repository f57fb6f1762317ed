/*
 * Holds one row of values for a vehicle: code, identifier, description, plate, a date, initial and
 * final odometer readings, distance and a control group, with no behaviour of its own.
 */
using System;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    internal class HistoricoxHodometro
    {
        public int CODIGO { get; set; }
        public string IDENTIFICADOR { get; set; }
        public string DESCRICAO { get; set; }
        public string PLACA { get; set; }
        public DateTime DATA { get; set; }
        public Decimal HODOMETROFINAL { get; set; }
        public Decimal HODOMETROINICIAL { get; set; }
        public Decimal DISTANCIA { get; set; }
        public string GRUPOCONTROLE { get; set; }
    }
}
