/*
 * Holds an active flag for child view models and raises IsActiveChanged when it changes, with an
 * overridable teardown hook.
 */
using System;
using Prism;
using Prism.Navigation;
using Prism.Mvvm;

namespace Evdevio.ViewModels
{
    public class ChildBaseViewModel : BindableBase, IActiveAware, IDestructible
    {

        bool isActive;
        protected static bool HasInitialized { get; set; }

        public bool IsActive
        {
            get => isActive;
            // The callback runs only when the value differs, so reassigning the same value raises
            // nothing.
            set => SetProperty(ref isActive, value, RaiseIsActiveChanged);
        }
        public event EventHandler IsActiveChanged;

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Destroy()
        {
        }
    }
}
