/*
 * Chooses which Logger flag gates a message and which marker exception is stored.
 */
namespace Infraestrutura.Enumeradores
{
    public enum TipoInfoLogger
    {
        Eventos,
        Geral
    }
}
