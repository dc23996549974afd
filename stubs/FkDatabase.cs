// Stand-in for the host's company database, kept in memory, and its RMK repositories.

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal;
public class FkDatabase : IDateProvider, IDateChangedProvider, IPeriodRepository
{
  private short currentYearId;
  public List<FinancialYear> Years { get; } = new List<FinancialYear>();
  public List<FkDocument> Documents { get; } = new List<FkDocument>();
  public List<BillingPlan> Plans { get; } = new List<BillingPlan>();
  public event Action YearChanged;
  public short CurrentYearId { get => currentYearId; set { currentYearId = value; YearChanged?.Invoke(); } }
  public short GetCurrentYearId() => CurrentYearId;
  public IEnumerable<FinancialYear> ReadAllFinancialYears() => Years;
}

public class BillingPlanCreationRecordsRepository(FkDatabase db) : IBillingPlanCreationRecordsRepository
{
  public IEnumerable<BillingPlanCreationRecord> Read(short yearId, IEnumerable<string> accounts) =>
    (from d in db.Documents where d.YearId == yearId from r in d.Records where accounts.Any(a => r.AccountNumber.StartsWith(a))
     select new BillingPlanCreationRecord { Id = r.Id, DocumentId = d.Id, DocumentYearId = d.YearId, DocumentName = d.Name, DocumentDate = d.Date, AccountNumber = r.AccountNumber, Side = r.Side, Amount = r.Amount })
    .Concat(accounts.Select(a => new BillingPlanCreationRecord { AccountNumber = a })).ToList();
}

public class BillingPlanPreviewRecordsRepository(FkDatabase db) : IBillingPlanPreviewRecordsRepository
{
  public IEnumerable<BillingPlanPreviewRecord> Read(short yearId)
  {
    var year = db.Years.First(y => y.Id == yearId);
    return (from p in db.Plans
            where p.Installments.Any(i => year.BeginDate <= i.Month && i.Month <= year.EndDate)
            let guid = p.Id.EmptyCreationDocumentOfValueId
            select new BillingPlanPreviewRecord
            {
              PlanId = p.Id, Id = guid?.ToString() ?? p.Number.ToString(), IsConfirmed = p.IsConfirmed, DimensioningStatus = p.DimensioningStatus,
              DocumentId = guid == null ? p.Id.DocumentId : (int?)null, RecordId = guid == null ? p.Id.RecordId : (int?)null, DocumentYearId = guid == null ? p.Id.DocumentYearId : (short?)null,
              ParentAccountNumber = p.ParentAccountNumber, DocumentName = p.DocumentName, DocumentDate = p.DocumentDate, Side = p.Side, Amount = p.Amount, Installments = p.Installments,
              FirstMonth = p.Installments.Min(i => i.Month), FirstUnbilledMonth = p.Installments.Where(i => !i.IsBilled).Select(i => (DateTime?)i.Month).Min()
            }).ToList();
  }
}

public class BillingPlanRepository(FkDatabase db) : IBillingPlanRepository
{
  public BillingPlan Read(BillingPlanId id) => db.Plans.FirstOrDefault(p => p.Id.Equals(id));
  public void Delete(BillingPlanId id) => db.Plans.RemoveAll(p => p.Id.Equals(id));

  // Each newly billed installment gets a billing document on the plan's account, other side.
  public void Save(BillingPlan plan)
  {
    if (!db.Plans.Any(p => p.Id.Equals(plan.Id)))
    {
      plan.Number = db.Plans.Select(p => p.Number).DefaultIfEmpty().Max() + 1;
      db.Plans.Add(plan);
    }
    foreach (var installment in plan.Installments.Where(i => i.IsBilled && i.BillingDocumentId == null))
    {
      var record = new FkRecord { Id = db.Documents.SelectMany(d => d.Records).Select(r => r.Id).DefaultIfEmpty().Max() + 1, AccountNumber = plan.ParentAccountNumber, Side = plan.Side == Side.Wn ? Side.Ma : Side.Wn, Amount = installment.Amount };
      var year = db.Years.First(y => y.BeginDate <= installment.Month && installment.Month <= y.EndDate);
      var document = new FkDocument { Id = db.Documents.Select(d => d.Id).DefaultIfEmpty().Max() + 1, YearId = year.Id, Name = "RMK " + installment.Month.ToString("MM/yyyy"), Date = installment.Month, Records = { record } };
      db.Documents.Add(document);
      installment.BillingDocumentId = document.Id;
      installment.BillingDocumentYearId = year.Id;
    }
  }
}
