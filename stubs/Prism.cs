// Stand-in for Prism (not served): the parts the module uses.
using Prism.Ioc;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Ioc
{
  public interface IContainerProvider { }
  public interface IContainerRegistry { }
}

namespace Prism.Modularity
{
  public interface IModule
  {
    void RegisterTypes(IContainerRegistry containerRegistry);
    void OnInitialized(IContainerProvider containerProvider);
  }
}

namespace Prism.Commands
{
  public class DelegateCommand(Action execute) : ICommand
  {
    public event EventHandler CanExecuteChanged { add { } remove { } }
    public bool CanExecute(object parameter) => true;
    public void Execute(object parameter) => execute();
  }
}

namespace Prism.Mvvm
{
  public class BindableBase : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Unlike Prism's SetProperty, which skips equal values and returns a bool, this always assigns
    /// and raises PropertyChanged.
    /// </summary>
    protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
      field = value;
      RaisePropertyChanged(propertyName);
    }

    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
