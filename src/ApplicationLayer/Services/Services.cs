/*
 * Application services. The first validates plan inputs into a list of messages. The second keeps
 * the RMK account list in memory. The third forwards reads and saves to the repositories, adding
 * the current financial year and the configured accounts.
 */
using Sage.PL.FK.Api.Interfaces.Services;
namespace Sage.PL.RMK.ApplicationLayer.Services;
public class CheckErrorsService : ICheckErrorsService
{
  public IList<string> GetErrors(string documentName, DateTime documentDate, decimal amount, DateTime firstMonth, int months)
  {
    var errors = new List<string>();
    // Every check runs, so all problems are reported together rather than only the first.
    if (string.IsNullOrWhiteSpace(documentName))
      errors.Add("Nazwa dokumentu nie może być pusta.");
    if (amount <= 0)
      errors.Add("Kwota planu musi być większa od zera.");
    if (months < 1)
      errors.Add("Liczba miesięcy musi wynosić co najmniej 1.");
    // The first month is compared with the first day of the document's month. For a document dated
    // the 20th, a first month on the 1st of that month passes, but any day of the previous month
    // fails.
    if (firstMonth < new DateTime(documentDate.Year, documentDate.Month, 1))
      errors.Add("Pierwszy miesiąc nie może poprzedzać miesiąca dokumentu.");
    return errors;
  }
}

public class AccountDataService : IAccountDataService
{
  public IList<string> RmkAccounts { get; private set; } = new List<string>();
  /// <summary>
  /// Replaces the list with a new copy, and later reads see it.
  /// </summary>
  public void SaveRmkAccounts(IEnumerable<string> accounts) => RmkAccounts = accounts.ToList();
}

public class BillingPlanDataService(IBillingPlanCreationRecordsRepository creationRecordsRepository, IBillingPlanPreviewRecordsRepository previewRecordsRepository,
  IBillingPlanRepository planRepository, IDateProvider dateProvider, IAccountDataService accountDataService) : IBillingPlanDataService
{
  /// <summary>
  /// The configured accounts take part in the query, so saving a new account list changes what the
  /// next reload of creation records returns.
  /// </summary>
  public IEnumerable<BillingPlanCreationRecord> ReadCreationRecords() => creationRecordsRepository.Read(dateProvider.GetCurrentYearId(), accountDataService.RmkAccounts);
  public IEnumerable<BillingPlanPreviewRecord> ReadPreviewRecords() => previewRecordsRepository.Read(dateProvider.GetCurrentYearId());
  public BillingPlan Read(BillingPlanId id) => planRepository.Read(id);
  public void Save(BillingPlan plan) => planRepository.Save(plan);
}
