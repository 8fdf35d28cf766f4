using FormsHelper.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welrazo.Helpers
{
    /// <summary>
    /// Keeps one view model per exact runtime type. Unlike ViewFactory there is no way to clear it,
    /// so instances live as long as the process.
    /// </summary>
    public static class ViewModelFactory
    {
        #region Fields

        /// <summary>
        /// Contains all the ViewModel instances that have been created so far.
        /// </summary>
        private static List<ViewModelBase> _activeInstances;

        #endregion

        #region Methods

        /// <summary>
        /// args are used only when the type is created the first time. Later calls return the
        /// existing instance unchanged.
        /// </summary>
        public static T GetViewModel<T>(params object[] args) where T : ViewModelBase
        {
            var type = typeof(T);

            ViewModelBase viewModel = null;

            if (HasTypeBeenCreatedBefore(type))
            {
                viewModel = _activeInstances.FirstOrDefault((vm) => vm.GetType() == type);
            }
            else
            {
                viewModel = (ViewModelBase)Activator.CreateInstance(type, args);
                _activeInstances.Add(viewModel);
            }

            return (T)viewModel;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns whether a ViewModel instance of the specified type has been created before.
        /// </summary>
        /// <param name="type">The type of the ViewModel</param>
        private static bool HasTypeBeenCreatedBefore(Type type)
        {
            // Creating the list here is what lets GetViewModel call Add right after a false
            // result.
            if (_activeInstances == null)
            {
                _activeInstances = new List<ViewModelBase>();
            }
            return _activeInstances != null && _activeInstances.Any((t) => t.GetType() == type);
        }

        #endregion
    }
}
