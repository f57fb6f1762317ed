/*
 * Collects integration data as a list of key/value dictionaries addressed by position, or as a
 * list of IViewModel objects. The indexed add, update and remove overloads check bounds and
 * whether the key exists. get returns the dictionary list whenever it has elements and the
 * view-model list otherwise, so filling both hides the view models.
 */
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Interfaces.Integrador;
using System;
using System.Collections.Generic;

namespace Dashboard.Dominio.ViewModel.Integrador
{
    public class ViewModelIntegrador : IViewModelIntegrador, IViewModel
    {
        private List<Dictionary<string, Object>> dadosDictionary { get; set; }
        private List<IViewModel> dadosViewModel { get; set; }

        public ViewModelIntegrador()
        {
            dadosDictionary = new List<Dictionary<string, Object>>();
            dadosViewModel = new List<IViewModel>();
        }

        public void add(int index, string chave, object valor)
        {
            // Only the last element or the one just past it can be written. With two elements,
            // index 1 adds to the last one, index 2 appends a new dictionary, and index 0 throws
            // as in use. Index 5 appends one dictionary, then fails on the lookup.
            if (index < 0)
                throw new Exception("Index inválido.");
            if (dadosDictionary.Count-1 > index)
                throw new Exception("Este index já está em uso");
            if (dadosDictionary.Count-1 < index)
                dadosDictionary.Add(new Dictionary<string, object>());
            if(dadosDictionary[index].ContainsKey(chave))
                throw new Exception("Esta chave já existe para este elemento");
            dadosDictionary[index].Add(chave, valor);
        }
        public void add(Dictionary<string, object> elemento)
        {
            dadosDictionary.Add(elemento);
        }
        public void add(IViewModel elemento)
        {
            dadosViewModel.Add(elemento);
        }

        public void update(int index, string chave, object valor)
        {
            if (index < 0)
                throw new Exception("Index inválido.");
            if (dadosDictionary.Count-1 < index)
                throw new Exception("Index inexistente.");
            if (!dadosDictionary[index].ContainsKey(chave))
                throw new Exception("Esta chave não existe para este elemento");
            dadosDictionary[index][chave] = valor;
        }
        public void update(int index, Dictionary<string, object> elemento)
        {
            if (index < 0)
                throw new Exception("Index inválido.");
            if (dadosDictionary.Count-1 < index)
                throw new Exception("Index inexistente.");
            dadosDictionary[index] = elemento;
        }

        public void remove(int index)
        {
            if (index < 0)
                throw new Exception("Index inválido.");
            if (dadosDictionary.Count-1 < index)
                throw new Exception("Index inexistente.");
            // Later elements move down one place, so indexes used afterwards with add or update
            // point at different entries.
            dadosDictionary.RemoveAt(index);
        }
        public void remove(Dictionary<string, object> elemento)
        {
            // Dictionary does not override Equals, so this removes that exact instance only;
            // nothing happens if it is absent.
            dadosDictionary.Remove(elemento);
        }
        public void remove(IViewModel elemento)
        {
            dadosViewModel.Remove(elemento);
        }

        public Object get()
        {   
            // Returns the live internal list, so callers cast it to List<Dictionary<string,
            // object>> or List<IViewModel>, and changes to it change this model.
            if(dadosDictionary.Count > 0)
                return dadosDictionary;
            return dadosViewModel;
        }
    }
}
