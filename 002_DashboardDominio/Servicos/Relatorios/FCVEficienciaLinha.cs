/*
 * Plain data class holding one record per line execution: execution date, line identifier and
 * description, realized departure and arrival times, their annulment flags as strings, and a code,
 * where the times and code may be null.
 */
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Grid;
using System;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class FCVEficienciaLinha
    {
        public DateTime Data_Execucao { get; set; }
        public string Identificador_Linha { get; set; }
        public string Descricao_Linha { get; set; }
        public DateTime? Hora_Realizada_Saida { get; set; }
        public string Saida_Anulada { get; set; }
        public int? Codigo { get; set; }
        public DateTime? Hora_Realizada_Chegada { get; set; }
        public string Chegada_Anulada { get; set; }
    }
}
