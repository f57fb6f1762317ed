/*
 * Contract for a service that supplies its data as an IViewModelIntegrador.
 */
namespace Dashboard.Dominio.Interfaces
{
    namespace Integrador
    {
        public interface ServicesIntegrador
        {
            IViewModelIntegrador GetData();
        }
    }
}
