using Microsoft.Extensions.Logging.Abstractions;
using Sage.PL.RMK.Module;
using Sage.PL.RMK.ViewLayer.Services;
using Sage.PL.Shell;
using Xunit;

// The container is built as the module builds it, over the host's stand-ins.
public class RmkModuleTests : IShowMessage
{
  /// <summary>
  /// Day one of a month, the base for every date in these tests; the seeded year starts two months
  /// before it and ends ten months after.
  /// </summary>
  private static readonly DateTime March = new DateTime(2026, 3, 1);
  private readonly FkDatabase db = new FkDatabase { Years = { new FinancialYear { Id = 1, BeginDate = March.AddMonths(-2), EndDate = March.AddMonths(10) } }, CurrentYearId = 1 };
  /// <summary>
  /// xUnit builds a new instance for each test, so every test starts from the fresh database and
  /// container set up by the constructor.
  /// </summary>
  private readonly IUnityContainer container = new UnityContainer();
  private readonly List<string> errors = new List<string>();
  private readonly RmkMasterViewModel master;

  public RmkModuleTests()
  {
    db.Documents.Add(new FkDocument { Id = 1, YearId = 1, Name = "FV", Date = March.AddDays(9), Records = { new FkRecord { Id = 1, AccountNumber = "640-1", Amount = 1200 } } });
    var host = new HostServices(db);
    foreach (var type in typeof(HostServices).GetInterfaces())
      container.RegisterInstance(type, host);
    // Registering the test as IShowMessage after the loop replaces the host's registration, so
    // errors land in the errors list instead of message boxes.
    container.RegisterInstance(db).RegisterInstance<IDateProvider>(db).RegisterInstance<IShowMessage>(this);
    var module = new RmkModule(container, null, this, host, host, host, db, db, db, host, host, NullLogger<RmkModule>.Instance, null);
    // ConfigureContainer is private and is reached through reflection; if it is renamed, GetMethod
    // returns null and every test fails here with a NullReferenceException.
    typeof(RmkModule).GetMethod("ConfigureContainer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(module, null);
    // Saving 640 before the master view model is resolved puts an account row after the document
    // record in the creation list, which Create and Dialog address by index.
    Resolve<IAccountDataService>().SaveRmkAccounts(new[] { "640" });
    master = Resolve<RmkMasterViewModel>();
  }

  private RmkPlanPreviewComponentViewModel Preview => master.RmkPlanPreviewComponentViewModel;
  /// <summary>
  /// The first stored plan, so tests with several plans read the one created first; it throws when
  /// no plan exists.
  /// </summary>
  private BillingPlan Plan => db.Plans[0];
  private T Resolve<T>() => container.Resolve<T>();
  /// <summary>
  /// The handler is resolved by the static type T, so the command must be passed as its concrete
  /// type.
  /// </summary>
  private void Handle<T>(T command) where T : IBusinessCommand => Resolve<IBusinessCommandHandler<T>>().Handle(command);

  /// <summary>
  /// Without an id it starts a new plan from the creation item at the given index; with an id it
  /// opens that plan, passing the confirmed flag of the first stored plan.
  /// </summary>
  private BillingPlanViewModel Dialog(BillingPlanId id = null, int record = 0)
  {
    var vm = Resolve<BillingPlanViewModel>();
    if (id == null)
      vm.InitializeNew(master.RmkPlanCreationComponentViewModel.Items[record]);
    else
      vm.InitializePlans(new[] { id }, "", Plan.IsConfirmed);
    return vm;
  }

  /// <summary>
  /// Builds a 1200 plan named BO from creation item record, asserts the save succeeded and returns
  /// the id of the last stored plan; the preview is reloaded so its Items include the new plan.
  /// </summary>
  private BillingPlanId Create(int record = 0, int months = 12, bool confirm = false)
  {
    var vm = Dialog(record: record);
    vm.DocumentName = "BO";
    vm.Amount = 1200;
    vm.Months = months;
    Assert.True(vm.Save());
    var id = db.Plans.Last().Id;
    if (confirm)
      Handle(new ConfirmBillingPlansCommand { Ids = new[] { id } });
    Preview.ReloadAsync();
    return id;
  }

  [Fact]
  public void Switching()
  {
    Resolve<IRmkModuleNavigator>().SwitchToRmkPlanPreviewView();
    Assert.Equal(RmkPlanComponent.RmkPlanPreviewComponent, master.CurrentPlanComponent);
  }

  [Fact]
  public void Accounts()
  {
    var accounts = Resolve<RmkAccountsViewModel>();
    accounts.Accounts += "\r\n201\r\n";
    accounts.Save();
    master.RmkPlanCreationComponentViewModel.Reload();
    // The document record comes first, then the saved accounts in the order they were saved.
    Assert.Equal(new[] { "640-1", "640", "201" }, master.RmkPlanCreationComponentViewModel.Items.Select(r => r.AccountNumber));
  }

  [Fact]
  public void PlanFromDocumentRecord()
  {
    Create();
    // 1200 over 12 months gives 100 per installment, and the first installment falls in the month
    // of the document date, nine days after March.
    Assert.Equal((BillingPlanId.ForBillingPlanWithCreationDocumentOfValue(1, 1, 1), March, 100m), (Plan.Id, Plan.Installments[0].Month, Plan.Installments[11].Amount));
    Assert.Equal(("1", 1), (Preview.Items[0].Id, Preview.Items[0].DocumentId));
  }

  [Fact]
  public void PlanFromAccountRow()
  {
    Create(1, 7);
    // 1200 over 7 months: six installments of 171.43 make 1028.58, leaving 171.42 for the last, so
    // the amounts still sum to 1200.
    Assert.Equal((171.43m, 171.42m), (Plan.Installments[0].Amount, Plan.Installments[6].Amount));
    // A plan on an account row has no source document, so the preview shows the id's empty
    // creation document id and a null DocumentId.
    Assert.Equal((Plan.Id.EmptyCreationDocumentOfValueId.ToString(), null), (Preview.Items[0].Id, Preview.Items[0].DocumentId));
  }

  [Fact]
  public void EditSavesConfirmsAndDeletes()
  {
    var vm = Dialog(Create());
    Plan.DimensioningStatus = WithDimensions;
    // Editing the months is expected to reset the status from WithDimensions to WithoutDimensions
    // and shrink the installments to six.
    vm.Months = 6;
    Assert.True(vm.Save());
    Assert.Equal((6, WithoutDimensions), (Plan.Installments.Count, Plan.DimensioningStatus));
    vm.Confirm();
    // The second plan is created and then deleted, leaving only the first, confirmed plan.
    Dialog(Create(1)).Delete();
    Assert.True(Assert.Single(db.Plans).IsConfirmed);
  }

  [Fact]
  public void PreviewUnlocks()
  {
    Create(confirm: true);
    Plan.DimensioningStatus = WithDimensions;
    Dialog(Plan.Id).Unlock();
    // Unlocking a dimensioned confirmed plan is expected to clear confirmation and mark its
    // dimensions as being updated; confirming again restores WithDimensions.
    Assert.Equal((false, WithDimensionsBeingUpdated), (Plan.IsConfirmed, Plan.DimensioningStatus));
    Dialog(Plan.Id).Confirm();
    Assert.Equal(WithDimensions, Plan.DimensioningStatus);
  }

  [Fact]
  public void Dimensioning()
  {
    Assert.True(DimensionHelper.Instance.VerfiyPermision());
    // The permission check passes while the licence check fails, yet dimensions are still expected
    // to be saved below.
    Assert.False(DimensionHelper.Instance.VerifyLicence());
    var vm = Resolve<DimensioningViewModel>();
    vm.Initialize(new[] { Create(confirm: true) });
    vm.Plans[0].Installments[0].Dimension = "MPK";
    vm.Save();
    Assert.Equal(("MPK", WithDimensions), (Plan.Installments[0].Dimension, Plan.DimensioningStatus));
  }

  [Fact]
  public void BillingUpToAMonth()
  {
    Create(confirm: true);
    var vm = Resolve<BillingCreationViewModel>();
    // Billing up to forty days after March reaches into the following month.
    vm.Initialize(Preview.Items, March.AddDays(40));
    vm.Bill();
    // The second installment is expected to point at billing document id 3 and the first unbilled
    // month to move two months on, so both months up to the date are billed.
    Assert.Equal(("RMK 04/2026", Side.Ma, 3), (db.Documents[2].Name, db.Documents[2].Records[0].Side, Plan.Installments[1].BillingDocumentId));
    Preview.ReloadAsync();
    Assert.Equal(March.AddMonths(2), Preview.Items[0].FirstUnbilledMonth);
  }

  [Fact]
  public void SettingsShowBilledPlans()
  {
    Handle(new BillBillingPlanInstallmentPeriodCommand { Ids = new[] { Create(0, 1, true) }, Period = March });
    // Changing only the edited setting leaves the preview unchanged; the billed one-month plan
    // shows up only after ApplySettings.
    master.PlanPreviewSettingsViewModel.EditedShowBilledPlans = true;
    Preview.ReloadAsync();
    Assert.Empty(Preview.Items);
    master.PlanPreviewSettingsViewModel.ApplySettings();
    Preview.ReloadAsync();
    Assert.Single(Preview.Items);
  }

  [Fact]
  public void ExportWritesCsv()
  {
    Create();
    var export = new PrintOrExportViewModel { FilePath = System.IO.Path.GetTempFileName() };
    master.PrintOrExport(export);
    // The test checks the second line of the file, expecting semicolon-separated fields: id, plan
    // name, account, amount and first month.
    Assert.Equal("1;BO;640-1;1200;03/2026", System.IO.File.ReadAllLines(export.FilePath)[1]);
  }

  [Fact]
  public void RefusalsChangeNothing()
  {
    var confirmed = Create(confirm: true);
    var open = Create(1);
    // A second plan on document record 0 is saved without checking the result; the plan count
    // asserted below shows it was not stored.
    Dialog().Save();
    Assert.False(Dialog(record: 1).Save());
    Handle(new DeleteBillingPlansCommand { Ids = new[] { open, confirmed } });
    Handle(new UpdateBillingPlanCommand { Id = confirmed, FirstMonth = March, Months = 2 });
    Handle(new UpdateBillingPlanCommand { Id = open, FirstMonth = March.AddMonths(-1), Months = 0 });
    Handle(new BillBillingPlanInstallmentPeriodCommand { Ids = new[] { confirmed, open }, Period = March });
    Handle(new BillBillingPlanInstallmentPeriodCommand { Ids = new[] { confirmed }, Period = March });
    Handle(new UnlockBillingPlansCommand { Ids = new[] { confirmed } });
    // Seven messages are expected in this order, compared only by how many lines each has; two of
    // them span two lines.
    Assert.Equal(new[] { 1, 2, 1, 1, 2, 1, 1 }, errors.Select(e => e.Split('\n').Length));
    // Two plans of 12 installments each remain, the first still confirmed, and exactly one
    // installment is billed, so the refused saves, deletes and updates left stored data as it was.
    Assert.Equal((2, true, 24), (db.Plans.Count, Plan.IsConfirmed, db.Plans.Sum(p => p.Installments.Count)));
    Assert.Single(db.Plans.SelectMany(p => p.Installments), i => i.IsBilled);
  }

  /// <summary>
  /// ShowMessage returns the caller's default result, errors are collected for the assertions, and
  /// every question is answered Yes.
  /// </summary>
  MessageResult IShowMessage.ShowMessage(string message, string caption, PossibleResults results, MessageType type, MessageResult result, object owner) => result;
  void IShowMessage.ShowError(string message, object owner) => errors.Add(message);
  MessageResult IShowMessage.ShowQuestion(string message, object owner) => MessageResult.Yes;
}
