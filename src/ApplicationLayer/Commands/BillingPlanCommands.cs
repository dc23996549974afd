/*
 * Plain data carriers, one per handler. Creation carries the source record and all plan inputs. An
 * update carries only the new schedule. The remaining commands act on a list of plan ids.
 */
namespace Sage.PL.RMK.ApplicationLayer.Commands;
public class CreateBillingPlanCommand : IBusinessCommand
{
  /// <summary>
  /// Its DocumentId decides whether the new plan's id comes from the document or from a fresh Guid.
  /// </summary>
  public BillingPlanCreationRecord CreationRecord { get; set; }
  public string DocumentName { get; set; }
  public DateTime DocumentDate { get; set; }
  public Side Side { get; set; }
  public decimal Amount { get; set; }
  public DateTime FirstMonth { get; set; }
  public int Months { get; set; }
}

public class UpdateBillingPlanCommand : IBusinessCommand
{
  public BillingPlanId Id { get; set; }
  public DateTime FirstMonth { get; set; }
  public int Months { get; set; }
}

public abstract class BillingPlansCommand : IBusinessCommand
{
  public IList<BillingPlanId> Ids { get; set; }
}

public class ConfirmBillingPlansCommand : BillingPlansCommand { }
public class UnlockBillingPlansCommand : BillingPlansCommand { }
public class DeleteBillingPlansCommand : BillingPlansCommand { }

public class BillBillingPlanInstallmentPeriodCommand : BillingPlansCommand
{
  /// <summary>
  /// Compared with each installment's first-of-month date, so any day inside a month includes that
  /// month.
  /// </summary>
  public DateTime Period { get; set; }
}
