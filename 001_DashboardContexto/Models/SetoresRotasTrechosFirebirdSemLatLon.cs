/*
 * The same route segment shape as SetoresRotasTrechosFirebird without the Latitude and Longitude
 * properties.
 */
namespace Dashboard.Contexto.Models
{
    public class SetoresRotasTrechosFirebirdSemLatLon
    {
        #region ATRIBUTOS

        public int CodigoRota { get; set; }
        public string DescMacroSetor { get; set; }
        public string DescSetor { get; set; }
        public string Descricao { get; set; }
        public string Sequencia { get; set; }
        public string Rua { get; set; }
        public string Transversal_Inicio { get; set; }
        public string Transversal_Fim { get; set; }
        public int distancia { get; set; }
        public string Instrucao { get; set; }
        public string tipo { get; set; }

        #endregion
    }
}
