using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Welrazo.Helpers
{
    /// <summary>
    /// Keeps at most one View per exact runtime type for the lifetime of the process, or until
    /// FlushCache is called.
    /// </summary>
    public static class ViewFactory
    {
        #region Fields

        /// <summary>
        /// Contains all the View instances that have been created so far.
        /// </summary>
        private static List<View> _activeInstances;

        #endregion

        #region Methods

        /// <summary>
        /// args only take effect on the first creation of a type. Later calls return the cached
        /// instance and ignore args. Activator throws if no constructor matches args.
        /// </summary>
        public static T GetView<T>(params object[] args) where T : View
        {
            var type = typeof(T);

            View view = null;
            
            // This check also creates the list lazily, so it must run before _activeInstances is
            // used below. Access is unsynchronized, so calls are expected on a single thread.
            if (HasTypeBeenCreatedBefore(type))
            {
                view = _activeInstances.FirstOrDefault((vm) => vm.GetType() == type);
            }
            else
            {
                view = (View)Activator.CreateInstance(type, args);
                _activeInstances.Add(view);
            }

            return (T)view;
        }

        /// <summary>
        /// Removes all strong references to View instances which means they will eventually be
        /// released by the Garbage Collector.
        /// </summary>
        public static void FlushCache()
        {
            // The null check covers a flush that happens before any view was ever requested.
            _activeInstances?.Clear();
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Returns whether a View instance of the specified type has been created before.
        /// </summary>
        /// <param name="type">The type of the View</param>
        private static bool HasTypeBeenCreatedBefore(Type type)
        {
            try
            {
                if (_activeInstances == null)
                {
                    _activeInstances = new List<View>();
                }
                return _activeInstances != null && _activeInstances.Any((t) => t.GetType() == type);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
