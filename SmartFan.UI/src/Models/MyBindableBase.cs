using Prism.Mvvm;

namespace SmartFan.UI.Models
{
    /// <summary>
    /// The view models' base: Prism's BindableBase (SetProperty, RaisePropertyChanged) under the
    /// name this part gives it.
    /// </summary>
    public abstract class MyBindableBase : BindableBase
    {
    }
}
