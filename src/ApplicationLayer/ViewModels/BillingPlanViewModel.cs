/*
 * Backs the billing plan dialog in three modes: a new plan from a creation record, a read-only
 * view of an account source, or one or more existing plans. Each Initialize method sets the title,
 * the read-only flag and the schedule fields. The Can and Has properties derive from those fields
 * and from whether plans were loaded. Save validates through the UI check, then sends either a
 * create command or one update per plan. The other actions send a single command covering all
 * loaded plans.
 */
namespace Sage.PL.RMK.ApplicationLayer.ViewModels;
public class BillingPlanViewModel(IUnityContainer container, IBillingPlanDataService dataService, ICheckErrorsUIService checkErrorsUIService) : BindableBase
{
  /// <summary>
  /// Only InitializeNew sets it, and the create branch of Save passes it on as the command's source
  /// record.
  /// </summary>
  private BillingPlanCreationRecord creationRecord;

  public string Title { get; private set; }
  public bool IsReadOnly { get; private set; }
  public bool CanSave => !IsReadOnly;
  public bool HasPlans => Plans.Count > 0;
  /// <summary>
  /// The source fields are shown only while no plans are loaded.
  /// </summary>
  public bool ShowsSource => !HasPlans;
  public bool CanConfirmOrDelete => !IsReadOnly && HasPlans;
  public bool CanUnlock => IsReadOnly && HasPlans;
  public string AccountNumber { get; private set; }
  public string DocumentName { get; set; }
  public DateTime DocumentDate { get; set; }
  public Side Side { get; set; }
  public decimal Amount { get; set; }
  public DateTime FirstMonth { get; set; }
  public int Months { get; set; }
  public List<BillingPlan> Plans { get; private set; } = new List<BillingPlan>();
  private List<BillingPlanId> Ids => Plans.Select(p => p.Id).ToList();

  public void InitializeNew(BillingPlanCreationRecord record)
  {
    creationRecord = record;
    // Reuses InitializeSource and then overrides the title and read-only flag that it sets. A
    // record without a date falls back to today, which also becomes the first month; the schedule
    // defaults to 12 months.
    InitializeSource(record.AccountNumber, record.DocumentName, record.DocumentDate ?? DateTime.Today, record.Side, record.Amount);
    Title = "Nowy plan RMK";
    IsReadOnly = false;
    Months = 12;
  }

  public void InitializeSource(string account, string name, DateTime date, Side side, decimal amount)
  {
    Title = "Plan RMK z konta " + account;
    IsReadOnly = true;
    AccountNumber = account;
    DocumentName = name;
    DocumentDate = FirstMonth = date;
    Side = side;
    Amount = amount;
  }

  public void InitializePlans(IEnumerable<BillingPlanId> ids, string title, bool preview)
  {
    Title = title;
    IsReadOnly = preview;
    Plans = ids.Select(dataService.Read).ToList();
    // The schedule shown comes from the first plan alone, and on Save it is applied to every plan
    // in a group. This requires at least one id, and that plan must have at least one installment.
    FirstMonth = Plans[0].Installments[0].Month;
    Months = Plans[0].Installments.Count;
  }

  public bool Save()
  {
    if (!HasPlans)
    {
      if (!checkErrorsUIService.Check(DocumentName, DocumentDate, Amount, FirstMonth, Months))
        return false;
      Send(new CreateBillingPlanCommand { CreationRecord = creationRecord, DocumentName = DocumentName, DocumentDate = DocumentDate, Side = Side, Amount = Amount, FirstMonth = FirstMonth, Months = Months });
      return true;
    }
    // Every plan is validated before any update is sent, so one invalid plan stops the whole
    // group.
    if (Plans.Any(p => !checkErrorsUIService.Check(p.DocumentName, p.DocumentDate, p.Amount, FirstMonth, Months)))
      return false;
    Plans.ForEach(p => Send(new UpdateBillingPlanCommand { Id = p.Id, FirstMonth = FirstMonth, Months = Months }));
    return true;
  }

  public void Confirm() => Send(new ConfirmBillingPlansCommand { Ids = Ids });
  public void Unlock() => Send(new UnlockBillingPlansCommand { Ids = Ids });
  public void Delete() => Send(new DeleteBillingPlansCommand { Ids = Ids });
  /// <summary>
  /// The handler is resolved from the container on each send, so whatever is registered for that
  /// command type handles it.
  /// </summary>
  private void Send<TCommand>(TCommand command) where TCommand : IBusinessCommand => container.Resolve<IBusinessCommandHandler<TCommand>>().Handle(command);
}
