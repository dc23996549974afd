// Stand-in for the host's libraries: the interfaces, DTOs, resources and billing plan model that the module names.
using System.Diagnostics;

namespace Sage.PL.Common.Application
{
  public class ModuleInitializeScope : IDisposable
  {
    public ModuleInitializeScope(object module) => Trace.WriteLine(module + " initializing");
    public void Dispose() => Trace.WriteLine("initialized");
  }
}

namespace Sage.PL.Common.Interfaces
{
  public enum PossibleResults { Ok, YesNo }
  public enum MessageType { OkOnly, Question, Error }
  public enum MessageResult { None, Ok, Yes, No }

  public interface IShowMessage
  {
    MessageResult ShowMessage(string message, string caption, PossibleResults possibleResults, MessageType messageType, MessageResult defaultResult, object owner);
    void ShowError(string message, object owner);
    MessageResult ShowQuestion(string message, object owner);
  }

  public interface ITelemetryLimitedService { void TrackLimitedQuantityPageView(string page); }
}

namespace Sage.PL.Navigation.Interfaces
{
  public interface IShellNavigator2
  {
    void RegisterCommand(RoutedCommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute);
    void AddToCommandPanel(RoutedUICommand command, Func<bool> isVisible);
    Task ShowViewAsync(Func<object> createView, FkOpenViewParams parameters);
  }

  public interface IInternalNavigationService { void RegisterNavigationItem(InternalNavigationItem item); }

  public record InternalNavigationItem(string Title, string Path, ICommand Command)
  {
    public int Order { get; set; }
  }
}

namespace Sage.PL.OnlineLicencing.Interfaces
{
  public interface IFunctionalitiesService { bool IsModuleFunctionalityAvailable(string moduleLicenceCode, string functionality); }
  public interface IModuleLicenceCodeProvider { string ModuleLicenceCode { get; } }
}

namespace Sage.PL.Users.Interfaces.Services
{
  public interface ILoginService { }
  public interface IPermissionsManager { bool HasPermission(string permission); }
}

namespace Sage.PL.FK.Api.ApplicationLayer.Resources
{
  public static class Resources { public const string FunctionalityNotAvailable = "Funkcjonalność nie jest dostępna w posiadanej licencji."; }
}

namespace Sage.PL.FK.Api.Interfaces
{
  public interface IFkNavigator { void OpenDocument(int yearId, int registerId, int documentId, int recordId); }
  public interface IDateChangedProvider { event Action YearChanged; }
}

namespace Sage.PL.FK.Api.Interfaces.Services
{
  public interface IDateProvider { short GetCurrentYearId(); }
}

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
  public interface IPeriodRepository { IEnumerable<FinancialYear> ReadAllFinancialYears(); }
}

namespace Sage.PL.FK.Api.Interfaces.DTO
{
  public class FinancialYear { public short Id; public DateTime BeginDate, EndDate; }
}

namespace Sage.PL.FK.Api.Interfaces.Models
{
  public class FkOpenViewParams { public string Title; }
}

namespace Sage.PL.FK.Api.ViewLayer.Interfaces.Commands
{
  public interface IBusinessCommand { }
  public interface IBusinessCommandHandler<TCommand> where TCommand : IBusinessCommand { void Handle(TCommand command); }
  public class BusinessException : Exception { public BusinessException(string message) : base(message) { } }
}

namespace Sage.PL.FK.Api.ViewLayer.Interfaces.Services
{
  public interface IBillingPlanDimensioningUIService
  {
    bool VerfiyPermision();
    bool VerifyLicence();
    void ShowDimensioningWindow(IList<BillingPlanId> ids, object owner);
  }
}

namespace Sage.PL.FK.Api.BusinessLayer.Enums
{
  public enum BillingPlanDimensioningStatus { WithoutDimensions, WithDimensions, WithDimensionsBeingUpdated }
  public enum Side { Wn, Ma }
}

namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
  public record BillingPlanId(Guid? EmptyCreationDocumentOfValueId, int DocumentId, int RecordId, short DocumentYearId)
  {
    public static BillingPlanId ForBillingPlanWithEmptyCreationDocumentOfValueId(Guid id) => new BillingPlanId(id, 0, 0, 0);
    public static BillingPlanId ForBillingPlanWithCreationDocumentOfValue(int documentId, int recordId, short documentYearId) => new BillingPlanId(null, documentId, recordId, documentYearId);
  }

  public class BillingPlan
  {
    public BillingPlanId Id { get; set; }
    public int Number { get; set; }
    public string DocumentName { get; set; }
    public DateTime DocumentDate { get; set; }
    public Side Side { get; set; }
    public decimal Amount { get; set; }
    public string ParentAccountNumber { get; set; }
    public bool IsConfirmed { get; set; }
    public BillingPlanDimensioningStatus DimensioningStatus { get; set; }
    public List<BillingInstallmentCost> Installments { get; set; }
  }
}

namespace Sage.PL.FK.Api.BusinessLayer.Entities.RMK
{
  public class BillingPlanCreationRecord
  {
    public int? Id { get; set; }
    public int? DocumentId { get; set; }
    public short? DocumentYearId { get; set; }
    public string DocumentName { get; set; }
    public DateTime? DocumentDate { get; set; }
    public string AccountNumber { get; set; }
    public Side Side { get; set; }
    public decimal Amount { get; set; }
  }

  public class BillingPlanPreviewRecord
  {
    public BillingPlanId PlanId { get; set; }
    public string Id { get; set; }
    public bool? IsConfirmed { get; set; }
    public BillingPlanDimensioningStatus DimensioningStatus { get; set; }
    public int? DocumentId { get; set; }
    public int? RecordId { get; set; }
    public short? DocumentYearId { get; set; }
    public string ParentAccountNumber { get; set; }
    public string AccountNumber { get; set; }
    public string DocumentName { get; set; }
    public DateTime? DocumentDate { get; set; }
    public Side Side { get; set; }
    public decimal? Amount { get; set; }
    public DateTime? FirstMonth { get; set; }
    public DateTime? FirstUnbilledMonth { get; set; }
    public List<BillingInstallmentCost> Installments { get; set; }
  }

  public class BillingInstallmentCost
  {
    public DateTime Month { get; set; }
    public decimal Amount { get; set; }
    public bool IsBilled { get; set; }
    public int? BillingDocumentId { get; set; }
    public short? BillingDocumentYearId { get; set; }
    public string Dimension { get; set; }
  }
}

namespace Sage.PL.FK.Api.BusinessLayer.Extensions
{
  public static class BillingPlanExtensions
  {
    public static bool IsGuid(this string value) => Guid.TryParse(value, out _);
    public static bool IsCreationDocument(this BillingPlanCreationRecord record) => record.DocumentId.HasValue;
  }
}

namespace Sage.PL.FK.Api.BusinessLayer.Models
{
  public class FkDocument { public int Id; public short YearId; public string Name; public DateTime Date; public List<FkRecord> Records = new List<FkRecord>(); }

  public class FkRecord { public int Id; public string AccountNumber; public Side Side; public decimal Amount; }
}

namespace Sage.PL.FK.Api.Interfaces.Repositories.BillingPlanDal
{
  public interface IBillingPlanCreationRecordsRepository { IEnumerable<BillingPlanCreationRecord> Read(short yearId, IEnumerable<string> accounts); }
  public interface IBillingPlanPreviewRecordsRepository { IEnumerable<BillingPlanPreviewRecord> Read(short yearId); }

  public interface IBillingPlanRepository
  {
    BillingPlan Read(BillingPlanId id);
    void Save(BillingPlan plan);
    void Delete(BillingPlanId id);
  }
}

namespace System.Runtime.CompilerServices
{
  internal static class IsExternalInit { }
}
