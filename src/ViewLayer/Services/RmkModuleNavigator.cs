/*
 * Opens the module's panels and dialogs. Each dialog gets a view model from the container and is
 * owned by the application's main window. On OK the dialog runs an optional action and then
 * reloads both plan lists; any other result runs neither. All plan dialogs share
 * BillingPlanViewModel and differ only in how it is initialized. MasterViewModel must be set
 * before any method here is called.
 */
using Sage.PL.RMK.ViewLayer.Views;
using System.Windows;
namespace Sage.PL.RMK.ViewLayer.Services;
public class RmkModuleNavigator(IUnityContainer container) : IRmkModuleNavigator
{
  public RmkMasterViewModel MasterViewModel { get; set; }

  public void SwitchToRmkPlanPreviewView()
  {
    MasterViewModel.CurrentPlanComponent = RmkPlanComponent.RmkPlanPreviewComponent;
    // The preview list is reloaded on every switch so that it reflects changes made elsewhere.
    MasterViewModel.RmkPlanPreviewComponentViewModel.ReloadAsync();
  }

  public void SwitchToRmkPlanCreationView()
  {
    MasterViewModel.CurrentPlanComponent = RmkPlanComponent.RmkPlanCreationComponent;
    // The creation list is reloaded on every switch so that it reflects changes made elsewhere.
    MasterViewModel.RmkPlanCreationComponentViewModel.Reload();
  }

  public void ShowConfigureRmkAccountsDialog()
  {
    var viewModel = container.Resolve<RmkAccountsViewModel>();
    ShowDialog(new RmkAccountsWindow(), viewModel, viewModel.Save);
  }

  public bool? ShowBillingCreationDialog(List<BillingPlanPreviewRecord> plans, DateTime? period)
  {
    var viewModel = container.Resolve<BillingCreationViewModel>();
    viewModel.Initialize(plans, period);
    return ShowDialog(new BillingCreationWindow(), viewModel, viewModel.Bill);
  }

  public void ShowDimensioningWindow(List<BillingPlanId> ids, object owner)
  {
    // The lists are reloaded whether or not the window was confirmed.
    DimensionHelper.Instance.ShowDimensioningWindow(ids, owner);
    ReloadLists();
  }

  public void ShowNewPlanDialog(BillingPlanCreationRecord record) => ShowPlanDialog(vm => vm.InitializeNew(record));
  /// <summary>
  /// The opening-balance variant opens the same dialog as a new plan.
  /// </summary>
  public void ShowBoBilingPlanCreationDialog(BillingPlanCreationRecord record) => ShowNewPlanDialog(record);
  public void ShowBoBilingPlanCreationDialogForPreview(string account, string name, DateTime date, Side side, decimal amount) => ShowPlanDialog(vm => vm.InitializeSource(account, name, date, side, amount));
  /// <summary>
  /// The number is used only in the title.
  /// </summary>
  public void ShowUnitBillingPlanDialog(BillingPlanId id, int number, bool preview) => ShowPlanDialog(vm => vm.InitializePlans(new[] { id }, "Plan RMK nr " + number, preview));
  public void ShowGroupBillingPlanDialog(IEnumerable<BillingPlanPreviewRecord> plans, bool preview) => ShowPlanDialog(vm => vm.InitializePlans(plans.Select(p => p.PlanId), "Plany RMK", preview));
  /// <summary>
  /// There is no OK action; the caller acts on the returned result.
  /// </summary>
  public bool? ShowPrintOrExportSettingsDialog(PrintOrExportViewModel viewModel) => ShowDialog(new PrintOrExportSettingsWindow(), viewModel);
  public void ShowPlanPreviewSettingsDialog(PlanPreviewSettingsViewModel viewModel) => ShowDialog(new PlanPreviewSettingsWindow(), viewModel, viewModel.ApplySettings);

  private void ShowPlanDialog(Action<BillingPlanViewModel> initialize)
  {
    var viewModel = container.Resolve<BillingPlanViewModel>();
    initialize(viewModel);
    // No OK action is passed because the plan window's buttons send their commands before closing
    // with true, which leaves only the reload.
    ShowDialog(new BillingPlanWindow(), viewModel);
  }

  // An object, not a Window: tests build this class under Mono, which has no WPF.
  private bool? ShowDialog(object window, object viewModel, Action onOk = null)
  {
    var dialog = (Window)window;
    dialog.DataContext = viewModel;
    // With no current Application, the dialog gets no owner.
    dialog.Owner = Application.Current?.MainWindow;
    var result = dialog.ShowDialog();
    if (result == true)
    {
      onOk?.Invoke();
      // The reload runs after the action so that the lists include what it saved.
      ReloadLists();
    }
    return result;
  }

  private void ReloadLists()
  {
    MasterViewModel.RmkPlanCreationComponentViewModel.Reload();
    MasterViewModel.RmkPlanPreviewComponentViewModel.ReloadAsync();
  }
}
