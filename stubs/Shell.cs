// Stand-ins for the host's main window and services; IFunctionalitiesService stands in for the licence server and always refuses.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Sage.PL.Shell;
public class ShellWindow : Window, IShellNavigator2, IInternalNavigationService
{
  private readonly Menu menu = new Menu();
  private readonly ToolBar panel = new ToolBar();
  private readonly ContentControl view = new ContentControl();

  public ShellWindow()
  {
    DockPanel.SetDock(menu, Dock.Top);
    DockPanel.SetDock(panel, Dock.Top);
    Content = new DockPanel { Children = { menu, panel, view } };
  }

  public void RegisterCommand(RoutedCommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute) => CommandBindings.Add(new CommandBinding(command, executed, canExecute));

  // Commands go to the view, whose DataContext is the module's view model; RequerySuggested holds handlers weakly.
  public void AddToCommandPanel(RoutedUICommand command, Func<bool> isVisible)
  {
    var button = new Button { Command = command, Content = command.Text };
    button.SetBinding(Button.CommandTargetProperty, new System.Windows.Data.Binding("Content") { Source = view });
    EventHandler update = (s, e) => button.Visibility = isVisible() ? Visibility.Visible : Visibility.Collapsed;
    button.Tag = update;
    CommandManager.RequerySuggested += update;
    panel.Items.Add(button);
  }

  public void RegisterNavigationItem(InternalNavigationItem item)
  {
    ItemsControl parent = menu;
    foreach (var name in item.Path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
    {
      var next = parent.Items.OfType<MenuItem>().FirstOrDefault(m => (string)m.Header == name);
      if (next == null)
        parent.Items.Add(next = new MenuItem { Header = name });
      parent = next;
    }
    var position = parent.Items.OfType<MenuItem>().Count(m => m.Tag is int order && order <= item.Order);
    parent.Items.Insert(position, new MenuItem { Header = item.Title, Command = item.Command, Tag = item.Order });
  }

  public Task ShowViewAsync(Func<object> createView, FkOpenViewParams parameters)
  {
    view.Content = createView();
    Title = parameters.Title;
    return Task.CompletedTask;
  }
}

public class HostServices(FkDatabase db) : IShowMessage, IFkNavigator, ITelemetryLimitedService, ILoginService, IPermissionsManager, IModuleLicenceCodeProvider, IFunctionalitiesService
{
  public string ModuleLicenceCode => "RMK";
  public bool IsModuleFunctionalityAvailable(string moduleLicenceCode, string functionality) => false;
  public bool HasPermission(string permission) => true;
  public void TrackLimitedQuantityPageView(string page) => Trace.WriteLine(page);
  public void ShowError(string message, object owner) => MessageBox.Show(message, "Błąd");
  public MessageResult ShowQuestion(string message, object owner) => ShowMessage(message, "", PossibleResults.YesNo, MessageType.Question, MessageResult.Yes, owner);

  public MessageResult ShowMessage(string message, string caption, PossibleResults possibleResults, MessageType messageType, MessageResult defaultResult, object owner) =>
    possibleResults == PossibleResults.Ok ? (MessageBox.Show(message, caption) == MessageBoxResult.OK ? MessageResult.Ok : MessageResult.None)
    : MessageBox.Show(message, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes ? MessageResult.Yes : MessageResult.No;

  public void OpenDocument(int yearId, int registerId, int documentId, int recordId)
  {
    var document = db.Documents.First(d => d.YearId == yearId && d.Id == documentId);
    MessageBox.Show(string.Join("\n", document.Records.Select(r => $"{r.AccountNumber} {r.Side} {r.Amount}")), document.Name);
  }
}
