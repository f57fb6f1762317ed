/*
 * Plain data class with no logic: record and vehicle codes, optional company code, identifier,
 * plate, timestamp, odometer, and a field description with its text value.
 */
using System;


namespace Dashboard.Dominio.Servicos.Relatorios
{
    class ControleAbastecimentoDetalhado
    {
        public int CODIGO { get; set; }
        public int CODIGOTR { get; set; }
        public int CODIGOVEICULO { get; set; }
        public Nullable<int> CODIGOEMPRESA { get; set; }
        public string IDENTIFICADOR { get; set; }
        public string PLACA { get; set; }
        public DateTime DATAHORA { get; set; }
        public decimal HODOMETRO { get; set; }
        public string DESCRICAO_CAMPO { get; set; }
        public string VALOR { get; set; }
    }
}
