/*
 * Plain data class pairing a string code with a name.
 */
namespace Dashboard.Dominio.Servicos.Relatorios
{
    class MotoristaControleAbastecimento
    {
        public string CODIGO { get; set; }
        public string NOME { get; set; }
    }
}
