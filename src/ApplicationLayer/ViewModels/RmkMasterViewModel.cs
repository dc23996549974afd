/*
 * Root view model of the module's main view. On construction it builds the creation and preview
 * list models, shares its preview settings with the preview list, registers itself with the
 * navigator, and loads both lists. It also tracks the shown panel and classifies the selected
 * creation record. Its export writes the preview list to a semicolon-separated file.
 */
using System.IO;
using System.Threading.Tasks;
namespace Sage.PL.RMK.ApplicationLayer.ViewModels;
public class RmkMasterViewModel : BindableBase
{
  private RmkPlanComponent currentPlanComponent;

  public RmkMasterViewModel(IRmkModuleNavigator navigator, IBillingPlanDataService dataService)
  {
    RmkPlanCreationComponentViewModel = new RmkPlanCreationComponentViewModel(dataService);
    // Property initializers run before this body, so the preview list receives the same settings
    // object that the settings dialog edits.
    RmkPlanPreviewComponentViewModel = new RmkPlanPreviewComponentViewModel(dataService, PlanPreviewSettingsViewModel);
    // Registered before loading so that the navigator can reach the lists from then on.
    navigator.MasterViewModel = this;
    RmkPlanCreationComponentViewModel.Reload();
    // ReloadAsync fills the list synchronously and returns a completed task, so the list is ready
    // when the constructor returns.
    RmkPlanPreviewComponentViewModel.ReloadAsync();
  }

  public RmkPlanComponent CurrentPlanComponent { get => currentPlanComponent; set => SetProperty(ref currentPlanComponent, value); }
  public RmkPlanCreationComponentViewModel RmkPlanCreationComponentViewModel { get; }
  public RmkPlanPreviewComponentViewModel RmkPlanPreviewComponentViewModel { get; }
  public PlanPreviewSettingsViewModel PlanPreviewSettingsViewModel { get; } = new PlanPreviewSettingsViewModel();
  public PrintOrExportViewModel PrintOrExportViewModel { get; } = new PrintOrExportViewModel();
  public BillingPlanCreationRecord SelectedCreationDocumentRecord => RmkPlanCreationComponentViewModel.SelectedItem;
  /// <summary>
  /// The comparison with true turns a missing selection into false.
  /// </summary>
  public bool SelectedRecordIsCreationDocument => SelectedCreationDocumentRecord?.IsCreationDocument() == true;
  /// <summary>
  /// A selected record with no document is an account row.
  /// </summary>
  public bool SelectedCreationDocumentIsAccount => SelectedCreationDocumentRecord != null && !SelectedRecordIsCreationDocument;

  public void PrintOrExport(PrintOrExportViewModel settings)
  {
    // One row per preview item. The first unbilled month is written as MM/yyyy and is left empty
    // once every installment is billed.
    var rows = RmkPlanPreviewComponentViewModel.Items.Select(p => string.Join(";", p.Id, p.DocumentName, p.ParentAccountNumber, p.Amount, p.FirstUnbilledMonth?.ToString("MM/yyyy")));
    // The header becomes the first line, and an existing file at the path is overwritten.
    File.WriteAllLines(settings.FilePath, rows.Prepend("Nr;Dokument;Konto;Kwota;Pierwsza nierozliczona rata"));
  }
}

public class RmkPlanCreationComponentViewModel(IBillingPlanDataService dataService) : BindableBase
{
  private List<BillingPlanCreationRecord> items;
  public List<BillingPlanCreationRecord> Items { get => items; private set => SetProperty(ref items, value); }
  public BillingPlanCreationRecord SelectedItem { get; set; }
  /// <summary>
  /// SetProperty raises change notification for the new list, so bound grids refresh.
  /// </summary>
  public void Reload() => Items = dataService.ReadCreationRecords().ToList();
}

public class RmkPlanPreviewComponentViewModel(IBillingPlanDataService dataService, PlanPreviewSettingsViewModel settings) : BindableBase
{
  private List<BillingPlanPreviewRecord> items;
  public List<BillingPlanPreviewRecord> Items { get => items; private set => SetProperty(ref items, value); }
  public List<BillingPlanPreviewRecord> PlanDetailsSelected { get; set; }
  public object FocusedFieldValue { get; set; }

  public Task ReloadAsync()
  {
    // Reads the applied setting, not the edited one; plans with no unbilled installment are hidden
    // unless billed plans are shown.
    Items = dataService.ReadPreviewRecords().Where(p => settings.ShowBilledPlans || p.FirstUnbilledMonth != null).ToList();
    return Task.CompletedTask;
  }
}

public class PlanPreviewSettingsViewModel : BindableBase
{
  public bool ShowBilledPlans { get; private set; }
  public bool EditedShowBilledPlans { get; set; }
  /// <summary>
  /// The dialog edits the Edited value, and only ApplySettings copies it into the value the preview
  /// filter reads.
  /// </summary>
  public void InitializeSettings() => EditedShowBilledPlans = ShowBilledPlans;
  public void ApplySettings() => ShowBilledPlans = EditedShowBilledPlans;
}

public class PrintOrExportViewModel : BindableBase
{
  /// <summary>
  /// Defaults to RMK.csv in the user's Documents folder.
  /// </summary>
  public string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RMK.csv");
}
