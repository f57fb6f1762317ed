/*
 * Contract for a view model that extends IViewModel with index-based add, update and remove of
 * key-value entries, dictionaries or nested view models, and returns its whole contents as an
 * untyped object.
 */
using System.Collections.Generic;

namespace Dashboard.Dominio.Interfaces
{
    namespace Integrador
    {
        public interface IViewModelIntegrador : IViewModel
        {
            void add(int index, string chave, object valor);
            void add(Dictionary<string, object> elemento);
            void add(IViewModel elemento);

            void update(int index, string chave, object valor);
            void update(int index, Dictionary<string, object> elemento);

            void remove(int index);
            void remove(Dictionary<string, object> elemento);
            void remove(IViewModel elemento);

            object get();
        }
    }
}
