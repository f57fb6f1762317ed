/*
 * Declares plain data-holder classes that have only auto-implemented public properties and no
 * behavior. They cover a driver record, per-driver telemetry, per-driver alarm entries, a scored
 * telemetry row, a per-driver convocation summary and a full convocation row. The classes share no
 * state and need no call order. They can be matched on common key values such as driver code and
 * matricula, though the property names and casing differ from class to class.
 */
using Newtonsoft.Json;
using System;
namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Groups a driver's Codigo, Nome and MatriculaMotorista with the integer CodigoEmpresa.
    /// </summary>
    public class MotoristasAux
    {
        public System.String Codigo { get; set; }
        public System.String Nome { get; set; }
        public System.String MatriculaMotorista { get; set; }
        public System.Int32 CodigoEmpresa { get; set; }
    }
    /// <summary>
    /// Repeats the same driver keys as MotoristasAux next to integer time counters and decimal
    /// measures. Its company property is spelled codigoEmpresa in lower camel case, so any
    /// name-based mapping must use that exact spelling.
    /// </summary>
    public class TelemetriaAux
    {
        public System.String CodigoMotorista { get; set; }
        public System.String MatriculaMotorista { get; set; }
        public System.Int32 codigoEmpresa { get; set; }
        public System.String NomeMotorista { get; set; }
        public System.Int32 TempoFaixaVerde { get; set; }
        public System.Int32 TempoDentroFaixaVerde { get; set; }
        public System.Decimal Eficiencia { get; set; }
        public System.Decimal Inconformidades { get; set; }
        public System.Decimal Hodometro { get; set; }
    }
    /// <summary>
    /// An entry is identified by the pair CodigoMotorista and CodigoAlarme. Peso and Permitido are
    /// nullable, so null can be told apart from zero, while Quantidade, Descontos, Excedido and
    /// Duracao default to 0 when unset.
    /// </summary>
    public class AlarmesAux
    {
        public System.String CodigoMotorista { get; set; }
        public System.Int32 CodigoAlarme { get; set; }
        public System.Int32 Quantidade { get; set; }
        public System.Decimal Descontos { get; set; }
        public System.Decimal Excedido { get; set; }
        public System.Decimal? Peso { get; set; }
        public System.Decimal? Permitido { get; set; }
        public System.Int32 Duracao { get; set; }
    }
    /// <summary>
    /// Keyed by Matricula rather than a driver code. Its three counts are nullable doubles, unlike
    /// the Int32 totals in ResumoConvocacao.
    /// </summary>
    public class TelemetriaGCEPT
    {
        public System.String Matricula { get; set; }
        public System.String Nome { get; set; }
        public System.Decimal Eficiencia { get; set; }
        public System.Decimal Inconformidades { get; set; }
        public System.Decimal Descontos { get; set; }
        public System.Decimal Acrescimos { get; set; }
        public System.Decimal PontuacaoFinal { get; set; }
        public System.Double? HorasTrabalho { get; set; }
        public System.Double? QuantidadeConvocacoes { get; set; }
        public System.Double? QuantidadeAlarmes { get; set; }
    }
    /// <summary>
    /// This class and Convocacoes have no access modifier, so they are internal to the assembly,
    /// unlike the public classes above.
    /// </summary>
    class ResumoConvocacao
    {
        public System.String Motorista { get; set; }
        public System.String NomeMotorista { get; set; }
        public System.Int32 convocacaoAnterior { get; set; }
        public System.Int32 totalConvocacoes { get; set; }
        public System.Int32 totalAlarmes { get; set; }
        public System.Int32 totalAbertas { get; set; }
        public System.Int32 totalAtrasadas { get; set; }
        public System.Int32 totalPrazo { get; set; }
    }
    class Convocacoes
    {
        /// <summary>
        /// Property names here are upper snake case, so mapping from sources that use these names
        /// lines up without renaming.
        /// </summary>
        public System.Int32 CODIGO { get; set; }
        public System.Int32 CODIGO_CONVOCACAO { get; set; }
        public System.Int32 CODIGO_ALARME { get; set; }
        public System.String STATUS_CONVOCACAO { get; set; }
        /// <summary>
        /// DATA_ALARME is not nullable and reads as DateTime.MinValue if never set, whereas the
        /// other dates below use null for "not set".
        /// </summary>
        public System.DateTime DATA_ALARME { get; set; }
        /// <summary>
        /// Coordinates and speed are nullable whole numbers, so no fractional value can be stored
        /// in them.
        /// </summary>
        public System.Int32? LATITUDE { get; set; }
        public System.Int32? LONGITUDE { get; set; }
        public System.Int32 CODIGO_VEICULO { get; set; }
        public System.String MATRICULA_MOTORISTA { get; set; }
        public System.String NOME_MOTORISTA { get; set; }
        public System.String DESCRICAO_ALARME { get; set; }
        public System.Int32? CODIGO_FCV { get; set; }
        public System.String DESCRICAO_TERMINAL { get; set; }
        public System.String ENLACE { get; set; }
        public System.Int32? VELOCIDADE { get; set; }
        public System.String TIPO_ALARME { get; set; }
        public System.String INFORMACOES_ADICIONAIS { get; set; }
        public System.Int32? REINCIDENTE { get; set; }
        public System.DateTime? DATA_PRIMEIRA_CHAMADA { get; set; }
        public System.DateTime? DATA_SEGUNDA_CHAMADA { get; set; }
        public System.DateTime? DATA_TERCEIRA_CHAMADA { get; set; }
        public System.DateTime? DATA_COMPARECIMENTO { get; set; }
        public System.String OBSERVACAO { get; set; }
        public System.String PROVIDENCIA_TOMADA { get; set; }
        public System.DateTime? DATA_ABERTURA { get; set; }
        public System.String PLACA { get; set; }
        public System.String IDENTIFICADOR { get; set; }
    }
}
