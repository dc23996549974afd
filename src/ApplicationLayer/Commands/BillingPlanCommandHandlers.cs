/*
 * Carry out billing-plan commands against the plan repository. Each handler reads the plans it
 * needs and checks its business rule, throwing a BusinessException on refusal before anything is
 * saved or deleted; otherwise it changes the plans and saves them. The base class supplies the
 * shared steps: reading plans by id, switching confirmation together with a matching
 * dimensioning-status move, and validating inputs before installments are computed. Confirmation
 * gates the other commands: only unconfirmed plans can be updated or deleted, only confirmed ones
 * can be billed, and a plan with a billed installment cannot be unlocked.
 */
namespace Sage.PL.RMK.ApplicationLayer.Commands;
public abstract class BillingPlanCommandHandler<TCommand> : IBusinessCommandHandler<TCommand> where TCommand : IBusinessCommand
{
  /// <summary>
  /// Filled by Unity property injection, so a handler created with new rather than resolved from
  /// the container has null here.
  /// </summary>
  [Dependency]
  public IBillingPlanRepository Repository { get; set; }
  [Dependency]
  public ICheckErrorsService CheckErrorsService { get; set; }

  public abstract void Handle(TCommand command);
  /// <summary>
  /// The list is materialized so that rule checks and later saves act on the same plan objects, in
  /// id order.
  /// </summary>
  protected List<BillingPlan> Read(IEnumerable<BillingPlanId> ids) => ids.Select(Repository.Read).ToList();

  /// <summary>
  /// Every plan gets the new flag, but its status moves only when it equals from. For example,
  /// confirming moves WithDimensionsBeingUpdated to WithDimensions and leaves WithoutDimensions as
  /// it is. Each plan is saved separately.
  /// </summary>
  protected void SetConfirmed(List<BillingPlan> plans, bool confirmed, BillingPlanDimensioningStatus from, BillingPlanDimensioningStatus to)
  {
    foreach (var plan in plans)
    {
      plan.IsConfirmed = confirmed;
      if (plan.DimensioningStatus == from)
        plan.DimensioningStatus = to;
      Repository.Save(plan);
    }
  }

  /// <summary>
  /// The thrown BusinessException is what BuisnessExceptionToMessageDecorator catches and shows as
  /// an error.
  /// </summary>
  protected void Refuse(bool refused, string message)
  {
    if (refused)
      throw new BusinessException(message);
  }

  /// <summary>
  /// All validation messages are joined with line breaks into one refusal. As a result, the
  /// calculator only ever runs with months of at least 1 and never divides by zero.
  /// </summary>
  protected List<BillingInstallmentCost> Installments(string documentName, DateTime documentDate, decimal amount, DateTime firstMonth, int months)
  {
    var errors = CheckErrorsService.GetErrors(documentName, documentDate, amount, firstMonth, months);
    Refuse(errors.Count > 0, string.Join(Environment.NewLine, errors));
    return BillingInstallmentsCalculator.Calculate(amount, firstMonth, months);
  }
}

public class CreateBillingPlanCommandHandler : BillingPlanCommandHandler<CreateBillingPlanCommand>
{
  public override void Handle(CreateBillingPlanCommand command)
  {
    var record = command.CreationRecord;
    // A record tied to a document gets an id built from its document, record and year. A second
    // plan for the same record therefore has an equal id and is refused below. An account-only
    // record gets a fresh Guid, so it never collides.
    var id = record.IsCreationDocument()
      ? BillingPlanId.ForBillingPlanWithCreationDocumentOfValue(record.DocumentId.Value, record.Id.Value, record.DocumentYearId.Value)
      : BillingPlanId.ForBillingPlanWithEmptyCreationDocumentOfValueId(Guid.NewGuid());
    Refuse(Repository.Read(id) != null, "Plan RMK dla tego zapisu już istnieje.");
    var installments = Installments(command.DocumentName, command.DocumentDate, command.Amount, command.FirstMonth, command.Months);
    Repository.Save(new BillingPlan { Id = id, DocumentName = command.DocumentName, DocumentDate = command.DocumentDate, Side = command.Side, Amount = command.Amount, ParentAccountNumber = record.AccountNumber, Installments = installments });
  }
}

public class UpdateBillingPlanCommandHandler : BillingPlanCommandHandler<UpdateBillingPlanCommand>
{
  public override void Handle(UpdateBillingPlanCommand command)
  {
    var plan = Repository.Read(command.Id);
    Refuse(plan.IsConfirmed, "Zatwierdzonego planu RMK nie można modyfikować.");
    // Validation uses the stored name, date and amount; an update changes only the first month and
    // the number of months.
    plan.Installments = Installments(plan.DocumentName, plan.DocumentDate, plan.Amount, command.FirstMonth, command.Months);
    // The installments have just been recreated without dimensions, so the status is reset to
    // match.
    plan.DimensioningStatus = WithoutDimensions;
    Repository.Save(plan);
  }
}

public class ConfirmBillingPlansCommandHandler : BillingPlanCommandHandler<ConfirmBillingPlansCommand>
{
  public override void Handle(ConfirmBillingPlansCommand command) => SetConfirmed(Read(command.Ids), true, WithDimensionsBeingUpdated, WithDimensions);
}

public class UnlockBillingPlansCommandHandler : BillingPlanCommandHandler<UnlockBillingPlansCommand>
{
  public override void Handle(UnlockBillingPlansCommand command)
  {
    var plans = Read(command.Ids);
    // A single billed installment in any of the plans refuses the whole batch.
    Refuse(plans.Any(p => p.Installments.Any(i => i.IsBilled)), "Nie można odblokować planu RMK z rozliczonymi ratami.");
    SetConfirmed(plans, false, WithDimensions, WithDimensionsBeingUpdated);
  }
}

public class DeleteBillingPlansCommandHandler : BillingPlanCommandHandler<DeleteBillingPlansCommand>
{
  public override void Handle(DeleteBillingPlansCommand command)
  {
    // If any plan in the batch is confirmed, no plan is deleted.
    Refuse(Read(command.Ids).Any(p => p.IsConfirmed), "Nie można usunąć zatwierdzonego planu RMK.");
    foreach (var id in command.Ids)
      Repository.Delete(id);
  }
}

public class BillBillingPlanInstallmentPeriodCommandHandler : BillingPlanCommandHandler<BillBillingPlanInstallmentPeriodCommand>
{
  public override void Handle(BillBillingPlanInstallmentPeriodCommand command)
  {
    var plans = Read(command.Ids);
    Refuse(plans.Any(p => !p.IsConfirmed), "Nie można rozliczyć niezatwierdzonego planu RMK.");
    foreach (var plan in plans)
    {
      // Installment months are first-of-month dates, so a Period anywhere in a month bills that
      // month too. For example, a Period on the 15th of March bills January through March.
      // Installments that were already billed are marked again.
      plan.Installments.Where(i => i.Month <= command.Period).ToList().ForEach(i => i.IsBilled = true);
      Repository.Save(plan);
    }
  }
}
