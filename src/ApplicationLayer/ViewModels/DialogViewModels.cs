/*
 * View models for three dialogs: billing plans up to a period, editing the RMK account list as
 * text, and setting installment dimensions.
 */
namespace Sage.PL.RMK.ApplicationLayer.ViewModels;
public class BillingCreationViewModel(IBusinessCommandHandler<BillBillingPlanInstallmentPeriodCommand> billHandler) : BindableBase
{
  public List<BillingPlanPreviewRecord> Plans { get; private set; }
  public DateTime Period { get; set; }

  public void Initialize(List<BillingPlanPreviewRecord> plans, DateTime? period)
  {
    Plans = plans;
    // With no period given, billing runs up to today.
    Period = period ?? DateTime.Today;
  }

  public void Bill() => billHandler.Handle(new BillBillingPlanInstallmentPeriodCommand { Ids = Plans.Select(p => p.PlanId).ToList(), Period = Period });
}

public class RmkAccountsViewModel(IAccountDataService accountDataService) : BindableBase
{
  public string Accounts { get; set; } = string.Join(Environment.NewLine, accountDataService.RmkAccounts);
  /// <summary>
  /// Splitting on both '\r' and '\n' leaves empty pieces between them, and blank lines are dropped
  /// after trimming. For example, "401\r\n 402 \r\n\r\n" saves 401 and 402.
  /// </summary>
  public void Save() => accountDataService.SaveRmkAccounts(Accounts.Split('\r', '\n').Select(a => a.Trim()).Where(a => a.Length > 0));
}

public class DimensioningViewModel(IBillingPlanDataService dataService) : BindableBase
{
  public List<BillingPlan> Plans { get; private set; }
  public void Initialize(IEnumerable<BillingPlanId> ids) => Plans = ids.Select(dataService.Read).ToList();

  public void Save()
  {
    foreach (var plan in Plans)
    {
      // Any installment with a dimension marks the plan WithDimensions, and none marks it
      // WithoutDimensions. In both cases this replaces WithDimensionsBeingUpdated.
      plan.DimensioningStatus = plan.Installments.Any(i => !string.IsNullOrEmpty(i.Dimension)) ? WithDimensions : WithoutDimensions;
      dataService.Save(plan);
    }
  }
}
