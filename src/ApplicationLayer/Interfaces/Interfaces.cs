/*
 * Contracts between the module's view models, services and navigation. Validation comes in two
 * forms: one returns error texts, and the UI form shows them and answers yes or no. The data
 * service reads current-year creation and preview records and reads and saves single plans. The
 * navigator opens panels and dialogs and holds the master view model.
 */
namespace Sage.PL.RMK.ApplicationLayer.Interfaces;
public interface ICheckErrorsService
{
  /// <summary>
  /// An empty list means the inputs are valid.
  /// </summary>
  IList<string> GetErrors(string documentName, DateTime documentDate, decimal amount, DateTime firstMonth, int months);
}

public interface ICheckErrorsUIService
{
  bool Check(string documentName, DateTime documentDate, decimal amount, DateTime firstMonth, int months);
}

public interface IAccountDataService
{
  IList<string> RmkAccounts { get; }
  void SaveRmkAccounts(IEnumerable<string> accounts);
}

public interface IBillingPlanDataService
{
  IEnumerable<BillingPlanCreationRecord> ReadCreationRecords();
  IEnumerable<BillingPlanPreviewRecord> ReadPreviewRecords();
  BillingPlan Read(BillingPlanId id);
  void Save(BillingPlan plan);
}

public interface IRmkModuleNavigator
{
  /// <summary>
  /// Set by RmkMasterViewModel's constructor; the navigator's reloads dereference it.
  /// </summary>
  RmkMasterViewModel MasterViewModel { get; set; }
  void SwitchToRmkPlanPreviewView();
  void SwitchToRmkPlanCreationView();
  void ShowConfigureRmkAccountsDialog();
  void ShowNewPlanDialog(BillingPlanCreationRecord record);
  void ShowBoBilingPlanCreationDialog(BillingPlanCreationRecord record);
  void ShowBoBilingPlanCreationDialogForPreview(string account, string name, DateTime date, Side side, decimal amount);
  void ShowUnitBillingPlanDialog(BillingPlanId id, int number, bool preview);
  void ShowGroupBillingPlanDialog(IEnumerable<BillingPlanPreviewRecord> plans, bool preview);
  void ShowDimensioningWindow(List<BillingPlanId> ids, object owner);
  /// <summary>
  /// The nullable result is the dialog's own result, which is true when the dialog closed with OK.
  /// </summary>
  bool? ShowBillingCreationDialog(List<BillingPlanPreviewRecord> plans, DateTime? period);
  bool? ShowPrintOrExportSettingsDialog(PrintOrExportViewModel viewModel);
  void ShowPlanPreviewSettingsDialog(PlanPreviewSettingsViewModel viewModel);
}
