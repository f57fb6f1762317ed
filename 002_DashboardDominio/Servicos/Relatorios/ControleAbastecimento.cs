/*
 * Plain data class with no behaviour: vehicle code and identifier, optional date, previous and
 * current odometer, litres, a consumption average and a drivers string.
 */
using System;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    class ControleAbastecimento
    {
        public int CodigoVeiculo { get; set; }
        public string IdentificadorVeiculo { get; set; }
        public DateTime? Data { get; set; }
        public decimal HodometroAnterior { get; set; }
        public decimal Hodometro { get; set; }
        public decimal Litros { get; set; }
        public decimal MediaConsumo { get; set; }
        public string Motoristas { get; set; }
    }
}
