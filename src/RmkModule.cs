/*
 * Sets up the RMK module when it is initialized. It registers its services and command handlers in
 * the Unity container, adds its routed UI commands to the shell's command panel, and adds a
 * navigation entry that opens the master view. Each command has a CanExecute handler that reads
 * the RmkMasterViewModel from the command source's DataContext. That handler enables the command
 * based on the active plan component and the selected plan rows, and the Executed handler then
 * opens dialogs through the module navigator. The CanExecute handlers for preview, edit and
 * dimensioning also set PanelMode, which the command panel's visibility predicates read. Financial
 * years are loaded lazily and the cache is cleared whenever the year-changed event fires.
 */
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Ioc;
using Prism.Modularity;
using Sage.PL.Common.Application;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.ApplicationLayer.Resources;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using Sage.PL.FK.Api.BusinessLayer.Entities.RMK;
using Sage.PL.FK.Api.BusinessLayer.Enums;
using Sage.PL.FK.Api.BusinessLayer.Extensions;
using Sage.PL.FK.Api.BusinessLayer.Models;
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal;
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.Interfaces.DTO;
using Sage.PL.FK.Api.Interfaces.Models;
using Sage.PL.FK.Api.Interfaces.Repositories;
using Sage.PL.FK.Api.Interfaces.Repositories.BillingPlanDal;
using Sage.PL.FK.Api.Interfaces.Services;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Commands;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.Navigation.Interfaces;
using Sage.PL.OnlineLicencing.Interfaces;
using Sage.PL.RMK.ApplicationLayer.Commands;
using Sage.PL.RMK.ApplicationLayer.Commands.Decorators;
using Sage.PL.RMK.ApplicationLayer.Enum;
using Sage.PL.RMK.ApplicationLayer.Interfaces;
using Sage.PL.RMK.ApplicationLayer.Services;
using Sage.PL.RMK.ApplicationLayer.Utils;
using Sage.PL.RMK.ApplicationLayer.ViewModels;
using Sage.PL.RMK.ViewLayer.Services;
using Sage.PL.RMK.ViewLayer.Views;
using Sage.PL.Users.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
namespace Sage.PL.RMK.Module
{
  public partial class RmkModule : IModule
  {
    /// <summary>
    /// Used both to register the module's types and to resolve views and services later.
    /// </summary>
    private readonly IUnityContainer container;
    private readonly IShellNavigator2 shellNavigator;
    private readonly IShowMessage showMessage;
    private readonly ILoginService loginService;
    private readonly IPermissionsManager permissionManager;
    private readonly IFkNavigator fkNavigator;
    private readonly IDateProvider dateProvider;
    private readonly IDateChangedProvider dateChangedProvider;
    private readonly IPeriodRepository periodRepository;
    /// <summary>
    /// Not readonly because it is assigned in ConfigureContainer; it stays null until OnInitialized
    /// runs, and every Executed handler depends on it.
    /// </summary>
    private IRmkModuleNavigator rmkModuleNavigator;
    private readonly IFunctionalitiesService functionalitiesService;
    private readonly IModuleLicenceCodeProvider moduleLicenceCodeProvider;
    /// <summary>
    /// Assigned in ConfigureContainer from a registration with the default lifetime, so this
    /// instance is not shared with other resolvers.
    /// </summary>
    private IBillingPlanDimensioningUIService dimensionHelper;
    private readonly ILogger _logger;
    /// <summary>
    /// The telemetry service is created only when SaveTelemetry first reads Value.
    /// </summary>
    private readonly Lazy<ITelemetryLimitedService> telemetryLimitedService;
    /// <summary>
    /// Serves as the view title, the message box caption and the navigation item label.
    /// </summary>
    private const string RMKTitle = "Rozliczenia Międzyokresowe Kosztów";
    public RmkModule(IUnityContainer container, IShellNavigator2 shellNavigator, IShowMessage showMessage, ILoginService loginService, IPermissionsManager permissionManager, IFkNavigator fkNavigator, IDateProvider dateProvider, IPeriodRepository periodRepository, IDateChangedProvider dateChangedProvider, IFunctionalitiesService functionalitiesService, IModuleLicenceCodeProvider moduleLicenceCodeProvider, ILogger<RmkModule> logger, Lazy<ITelemetryLimitedService> telemetryLimitedService)
    {
      this.container = container;
      this.shellNavigator = shellNavigator;
      this.showMessage = showMessage;
      this.loginService = loginService;
      this.permissionManager = permissionManager;
      this.fkNavigator = fkNavigator;
      this.dateProvider = dateProvider;
      this.dateChangedProvider = dateChangedProvider;
      this.periodRepository = periodRepository;
      this.functionalitiesService = functionalitiesService;
      this.moduleLicenceCodeProvider = moduleLicenceCodeProvider;
      _logger = logger;
      this.telemetryLimitedService = telemetryLimitedService;
      // The subscription lasts as long as the module, so every year change invalidates the cached
      // financial years.
      dateChangedProvider.YearChanged += DateChangedProvider_YearChanged;
    }

    private void DateChangedProvider_YearChanged()
    {
      // The next read of FinancialYears reloads the list from the repository.
      financialYears = null;
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
      using (new ModuleInitializeScope(this))
      {
        // Must run first because the command handlers registered below use rmkModuleNavigator,
        // which is resolved here.
        ConfigureContainer();
        InitializeCommands();
        InitailizeCommandHandlers();
        // The delegate command opens the master view, subject to the licence check in
        // ShowRmkViewExecuted.
        container.Resolve<IInternalNavigationService>().RegisterNavigationItem(new InternalNavigationItem(RMKTitle, "Raporty\\Dokumenty\\", new DelegateCommand(ShowRmkViewExecuted))
        {
          Order = 6
        });
      }
    }

    private void ConfigureContainer()
    {
      // Registered as a container singleton and resolved at once, so this field and any other
      // resolver share one navigator instance.
      container.RegisterType<IRmkModuleNavigator, RmkModuleNavigator>(new ContainerControlledLifetimeManager());
      rmkModuleNavigator = container.Resolve<IRmkModuleNavigator>();
      // The default lifetime makes each Resolve return a new DimensionHelper.
      container.RegisterType<IBillingPlanDimensioningUIService, DimensionHelper>();
      dimensionHelper = container.Resolve<IBillingPlanDimensioningUIService>();
      // Both data services are container singletons, so every view model that resolves them shares
      // their state.
      container.RegisterType<IBillingPlanDataService, BillingPlanDataService>(new ContainerControlledLifetimeManager());
      container.RegisterType<IAccountDataService, AccountDataService>(new ContainerControlledLifetimeManager());
      container.RegisterType<ICheckErrorsUIService, CheckErrorsUIService>();
      container.RegisterType<ICheckErrorsService, CheckErrorsService>();
      container.RegisterType<IBillingPlanCreationRecordsRepository, BillingPlanCreationRecordsRepository>();
      container.RegisterType<IBillingPlanPreviewRecordsRepository, BillingPlanPreviewRecordsRepository>();
      container.RegisterType<IBillingPlanRepository, BillingPlanRepository>();
      // Each business command gets its real handler wrapped in the exception-to-message decorator;
      // see RegisterBusinessCommandHandler.
      RegisterBusinessCommandHandler<CreateBillingPlanCommand, CreateBillingPlanCommandHandler>();
      RegisterBusinessCommandHandler<ConfirmBillingPlansCommand, ConfirmBillingPlansCommandHandler>();
      RegisterBusinessCommandHandler<UnlockBillingPlansCommand, UnlockBillingPlansCommandHandler>();
      RegisterBusinessCommandHandler<BillBillingPlanInstallmentPeriodCommand, BillBillingPlanInstallmentPeriodCommandHandler>();
      RegisterBusinessCommandHandler<UpdateBillingPlanCommand, UpdateBillingPlanCommandHandler>();
      RegisterBusinessCommandHandler<DeleteBillingPlansCommand, DeleteBillingPlansCommandHandler>();
    }

    /// <summary>
    /// Registers the real handler under a name and makes the decorator the unnamed default
    /// registration, with the named handler injected into the decorator. Anyone resolving
    /// IBusinessCommandHandler&lt;TCommand&gt; therefore gets the decorator.
    /// </summary>
    private void RegisterBusinessCommandHandler<TCommand, THandler>() where TCommand : IBusinessCommand where THandler : IBusinessCommandHandler<TCommand>
    {
      // For CreateBillingPlanCommandHandler the name is "Original." followed by that handler's
      // full type name, so names never collide between handlers.
      var registeredInstanceName = "Original." + typeof(THandler).FullName;
      container.RegisterType<IBusinessCommandHandler<TCommand>, THandler>(registeredInstanceName);
      container.RegisterType<IBusinessCommandHandler<TCommand>, BuisnessExceptionToMessageDecorator<TCommand>>(new InjectionConstructor(
        new ResolvedParameter<IBusinessCommandHandler<TCommand>>(registeredInstanceName)
      ));
    }

    private void InitializeCommands()
    {
      // Reads every public field of RmkUICommands by reflection and casts its static value to
      // RoutedUICommand. PreviewBillingPlan is visible unless PanelMode is ForEditPlan,
      // EditBillingPlan is visible only in ForEditPlan, and every other command is always visible.
      foreach (var command in typeof(RmkUICommands).GetFields().Select(f => (RoutedUICommand)f.GetValue(null)))
        shellNavigator.AddToCommandPanel(command, command == RmkUICommands.PreviewBillingPlan ? IsVisibleShowBillingPlanCommand : command == RmkUICommands.EditBillingPlan ? IsVisibleEditBillingPlanCommand : () => true);
    }

    private void InitailizeCommandHandlers()
    {
      // Binds each command to its Executed and CanExecute handlers; the handlers receive the view
      // model through the event source's DataContext.
      shellNavigator.RegisterCommand(RmkUICommands.RmkAccounts, RmkAccountsExecuted, CanExecuteRmkAccounts);
      shellNavigator.RegisterCommand(RmkUICommands.SwitchToCreateBillingPlanView, SwitchToCreateBillingPlanViewExecuted, CanSwitchToCreateBillingPlanView);
      shellNavigator.RegisterCommand(RmkUICommands.SwitchToBillingPlanListView, SwitchToBillingPlanListViewExecuted, CanExecuteSwitchToBillingPlanListView);
      shellNavigator.RegisterCommand(RmkUICommands.CreateBillingPlan, CreateBillingPlanExecuted, CanExecuteCreateBillingPlan);
      shellNavigator.RegisterCommand(RmkUICommands.CreateBoBillingPlan, CreateBoBillingPlanExecuted, CanExecuteCreateBoBillingPlan);
      shellNavigator.RegisterCommand(RmkUICommands.EditBillingPlan, EditBillingPlanExecuted, CanExecuteEditBillingPlan);
      shellNavigator.RegisterCommand(RmkUICommands.DimensionBillingPlan, DimensionBillingPlanExecuted, CanExecuteDimensionBillingPlan);
      shellNavigator.RegisterCommand(RmkUICommands.PrePayRmkPlan, PrePayRmkPlanExecutedAsync, CanExecutePrePayRmkPlan);
      shellNavigator.RegisterCommand(RmkUICommands.Document, DocumentExecuted, CanExecuteDocument);
      shellNavigator.RegisterCommand(RmkUICommands.Settings, ShowSettingsExecuted, CanExecuteShowSettings);
      shellNavigator.RegisterCommand(RmkUICommands.Export, ShowExportExecuted, CanExecuteExport);
      shellNavigator.RegisterCommand(RmkUICommands.PreviewBillingPlan, PreviewBillingPlanExecuted, CanExecutePreviewBillingPlan);
    }

    private void ShowRmkViewExecuted()
    {
      try
      {
        // The view opens only when the "RMK" functionality is licensed for the current module
        // licence code; otherwise an OK-only message is shown.
        if (!functionalitiesService.IsModuleFunctionalityAvailable(moduleLicenceCodeProvider.ModuleLicenceCode, "RMK"))
        {
          showMessage.ShowMessage(Resources.FunctionalityNotAvailable, RMKTitle, PossibleResults.Ok, MessageType.OkOnly, MessageResult.Ok, null);
        }
        else
        {
          // The view is resolved through a factory, so it is built only when the shell actually
          // shows it.
          shellNavigator.ShowViewAsync(() => container.Resolve<RmkMasterView>(), new FkOpenViewParams
          {
            Title = RMKTitle
          });
        }
      }
      catch (Exception ex)
      {
        // Failures from the licence check or from starting navigation are shown as an error
        // message and are not rethrown.
        showMessage.ShowError(ex.Message, null);
      }
    }

    /// <summary>
    /// Starts at Default (0). The CanExecute handlers for preview, edit and dimensioning overwrite
    /// it, so its value reflects whichever of them ran last.
    /// </summary>
    private CommandPanelMode PanelMode { get; set; }

    private bool IsVisibleShowBillingPlanCommand()
    {
      // Depends on the enum's numeric order: both Default (0) and ForViewPlan (1) are below
      // ForEditPlan (2), so the preview button shows in both modes.
      return PanelMode < CommandPanelMode.ForEditPlan;
    }

    private bool IsVisibleEditBillingPlanCommand()
    {
      return PanelMode == CommandPanelMode.ForEditPlan;
    }

    private T GetParam<T>(RoutedEventArgs e) where T : class
    {
      // Returns null when the source is not a FrameworkElement or its DataContext is not of type
      // T.
      return (e.Source as FrameworkElement)?.DataContext as T;
    }

    /// <summary>
    /// Enabled only on the preview component when at least one selected row has IsConfirmed set and
    /// none of those rows is false; rows with a null IsConfirmed are ignored. For example, selected
    /// rows [true, null] give confirmed = [true], so the command is enabled and the mode becomes
    /// ForViewPlan, while [true, false] disables it.
    /// </summary>
    private void CanExecutePreviewBillingPlan(object sender, CanExecuteRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm != null)
      {
        if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent)
        {
          if (vm.RmkPlanPreviewComponentViewModel?.PlanDetailsSelected?.Count > 0)
          {
            var confirmed = vm.RmkPlanPreviewComponentViewModel.PlanDetailsSelected.Where(p => p.IsConfirmed.HasValue);
            if (confirmed.Count() > 0)
            {
              if (!confirmed.Any(p => p.IsConfirmed == false))
              {
                e.CanExecute = true;
                PanelMode = CommandPanelMode.ForViewPlan;
                return;
              }
            }
          }
        }
      }

      // A failed preview check leaves ForEditPlan in place, so disabling preview does not hide an
      // edit button that the edit check enabled.
      if (PanelMode != CommandPanelMode.ForEditPlan)
        PanelMode = CommandPanelMode.ForViewPlan;

      e.CanExecute = false;
    }

    /// <summary>
    /// The opposite of the preview check: enabled when any row with IsConfirmed set is false. For
    /// example, [true, false] enables it and sets ForEditPlan, so preview and edit are never both
    /// enabled for the same selection.
    /// </summary>
    private void CanExecuteEditBillingPlan(object sender, CanExecuteRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm != null)
      {
        if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent)
        {
          if (vm.RmkPlanPreviewComponentViewModel?.PlanDetailsSelected?.Count > 0)
          {
            var confirmed = vm.RmkPlanPreviewComponentViewModel.PlanDetailsSelected.Where(p => p.IsConfirmed.HasValue);
            if (confirmed.Count() > 0)
            {
              if (confirmed.Any(p => p.IsConfirmed == false))
              {
                e.CanExecute = true;
                PanelMode = CommandPanelMode.ForEditPlan;
                return;
              }
            }
          }
        }
      }

      // Any failure resets the mode to ForViewPlan.
      PanelMode = CommandPanelMode.ForViewPlan;

      e.CanExecute = false;
    }

    /// <summary>
    /// All() over a non-empty set of rows with IsConfirmed set is the same condition as the preview
    /// check, but success sets ForEditPlan. The final PanelMode therefore depends on which
    /// CanExecute handler ran last.
    /// </summary>
    private void CanExecuteDimensionBillingPlan(object sender, CanExecuteRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm != null)
      {
        if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent)
        {
          if (vm.RmkPlanPreviewComponentViewModel?.PlanDetailsSelected?.Count > 0)
          {
            var confirmed = vm.RmkPlanPreviewComponentViewModel.PlanDetailsSelected.Where(p => p.IsConfirmed.HasValue);
            if (confirmed.Count() > 0)
            {
              if (confirmed.All(p => p.IsConfirmed == true))
              {
                e.CanExecute = true;
                PanelMode = CommandPanelMode.ForEditPlan;
                return;
              }
            }
          }
        }
      }

      PanelMode = CommandPanelMode.ForViewPlan;

      e.CanExecute = false;
    }

    /// <summary>
    /// Preview and edit share one implementation; only the preview flag passed to the dialogs
    /// differs.
    /// </summary>
    private void PreviewBillingPlanExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      PreviewOrEditBillingPlanExecuted(vm, true);
    }



    private void EditBillingPlanExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      PreviewOrEditBillingPlanExecuted(vm, false);
    }

    private void DimensionBillingPlanExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      // Permission and licence are checked through the static DimensionHelper.Instance before the
      // selection is read, and the method returns without action if either check fails.
      if (!DimensionHelper.Instance.VerfiyPermision() || !DimensionHelper.Instance.VerifyLicence())
        return;

      if (vm != null)
      {
        if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent)
        {
          if (vm.RmkPlanPreviewComponentViewModel?.PlanDetailsSelected?.Count > 0)
          {
            // Only rows with IsConfirmed set and a non-null Id are dimensioned.
            var confirmed = vm.RmkPlanPreviewComponentViewModel.PlanDetailsSelected.Where(p => (p.IsConfirmed.HasValue && p.Id != null));
            if (confirmed != null)
            {

              List<Guid> ids = new List<Guid>();
              List<Tuple<int, int, short>> creationDocIds = new List<Tuple<int, int, short>>();
              List<BillingPlanId> creationDocs = new List<BillingPlanId>();
              foreach (var plan in confirmed)
              {
                // A GUID Id marks a plan with no creation document. Any other row is identified by
                // its document, record and year ids, and the nullable casts require all three to
                // have values.
                if (plan.Id.IsGuid())
                  ids.Add(new Guid(plan.Id));
                else
                  creationDocIds.Add(new Tuple<int, int, short>((int)plan.DocumentId, (int)plan.RecordId, (short)plan.DocumentYearId));
              }

              // Plans identified by GUID are added before those identified by document, whatever
              // order they were selected in.
              for (int i = 0; i < ids.Count; i++)
              {
                creationDocs.Add(BillingPlanId.ForBillingPlanWithEmptyCreationDocumentOfValueId(ids[i]));
              }
              for (int i = 0; i < creationDocIds.Count; i++)
              {
                creationDocs.Add(BillingPlanId.ForBillingPlanWithCreationDocumentOfValue(creationDocIds[i].Item1, creationDocIds[i].Item2, creationDocIds[i].Item3));
              }

              // The sender becomes the owner window if it is a Window; otherwise null is passed.
              rmkModuleNavigator.ShowDimensioningWindow(creationDocs, sender as Window);
            }
          }
        }
      }
    }

    private void PreviewOrEditBillingPlanExecuted(RmkMasterViewModel vm, bool preview)
    {
      if (vm != null)
      {
        if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent)
        {
          if (vm.RmkPlanPreviewComponentViewModel?.PlanDetailsSelected?.Count > 0)
          {
            var confirmed = vm.RmkPlanPreviewComponentViewModel.PlanDetailsSelected.Where(p => (p.IsConfirmed.HasValue && p.Id != null));
            if (confirmed.Any())
            {
              // Opens the single-plan dialog for the first eligible row when there is exactly one
              // such row or the panel is not in edit mode; otherwise it opens the group dialog.
              // For example, three rows in ForViewPlan open only the first row, while three rows
              // in ForEditPlan open the group dialog.
              if (confirmed.Count() == 1 || PanelMode != CommandPanelMode.ForEditPlan)
              {
                //Jeżeli którykolwiek z planów został zatwierdzony i został użyty w metodzie wymiarowania to wyświetlić pytanie
                if (confirmed.Any(p => p.DimensioningStatus == BillingPlanDimensioningStatus.WithDimensions)
                  || (confirmed.Any(p => p.DimensioningStatus == BillingPlanDimensioningStatus.WithDimensionsBeingUpdated) && confirmed.All(p => p.IsConfirmed.Value == false)))
                {
                  /// Master: RK-18749 - Modyfikacja sposobu wyrażania wartości wymiaru, z poziomu dokumentu księgowego w module RMK
                  var result = showMessage.ShowQuestion("Dla rat planu RMK wskazano wartości wymiarów. Zapisanie modyfikacji planu RMK spowoduje usunięcie istniejących wartości wymiarów. Czy kontynuować?", null);
                  // The question is asked when any row has dimensions, or when any row's
                  // dimensions are being updated and every row is unconfirmed. Answering No
                  // cancels without opening a dialog, in preview mode too.
                  if (result == MessageResult.No)
                  {
                    return;
                  }
                }

                // Cannot be null because confirmed.Any() was true above.
                var plan = confirmed.FirstOrDefault();

                if (plan.Id.IsGuid())
                {
                  var guid = new Guid(plan.Id);
                  rmkModuleNavigator.ShowUnitBillingPlanDialog(BillingPlanId.ForBillingPlanWithEmptyCreationDocumentOfValueId(guid), 0, preview);
                }
                else
                {
                  // TryParse leaves number at 0 when the Id is not numeric.
                  var number = 0;
                  int.TryParse(plan.Id, out number);
                  rmkModuleNavigator.ShowUnitBillingPlanDialog(BillingPlanId.ForBillingPlanWithCreationDocumentOfValue((int)plan.DocumentId, (int)plan.RecordId, (short)plan.DocumentYearId), number, preview);
                }
              }
              else
              {
                // Passes the deferred query itself, so the filter is re-evaluated each time the
                // dialog enumerates it.
                rmkModuleNavigator.ShowGroupBillingPlanDialog(confirmed, preview);
              }

            }
          }
        }
      }
    }

    /// <summary>
    /// A null value means the list has not been loaded since the last year change.
    /// </summary>
    private List<FinancialYear> financialYears;
    private List<FinancialYear> FinancialYears
    {
      get
      {
        if (financialYears == null)
        {
          // Sorted by BeginDate ascending, so First() is the earliest financial year.
          financialYears = periodRepository.ReadAllFinancialYears().OrderBy(y => y.BeginDate).ToList();
        }

        return financialYears;
      }
    }

    /// <summary>
    /// An opening-balance plan is allowed only while the current year is the earliest financial
    /// year. For example, with years whose Ids are 3 and 4 in begin-date order and current year Id
    /// 4, the command is disabled.
    /// </summary>
    private void CanExecuteCreateBoBillingPlan(object sender, CanExecuteRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm == null || vm.SelectedCreationDocumentRecord == null)
      {
        e.CanExecute = false;
        return;
      }

      // An empty list disables the command and also keeps First() below from throwing.
      if (FinancialYears.Count == 0)
      {
        e.CanExecute = false;
        return;
      }

      var firstYear = FinancialYears.First();
      var currentYearId = dateProvider.GetCurrentYearId();
      e.CanExecute = firstYear.Id == currentYearId;
    }

    private void CreateBoBillingPlanExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm != null && vm.SelectedCreationDocumentRecord != null)
      {
        var creationDocument = vm.SelectedCreationDocumentRecord;
        rmkModuleNavigator.ShowBoBilingPlanCreationDialog(creationDocument);
      }
    }



    private void CanExecuteCreateBillingPlan(object sender, CanExecuteRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm == null || vm.SelectedCreationDocumentRecord == null)
      {
        e.CanExecute = false;
        return;
      }

      // A creation document enables the command directly. Otherwise, for an account record, the
      // opening-balance rule decides.
      e.CanExecute = vm.SelectedRecordIsCreationDocument;

      if (!e.CanExecute && vm.SelectedCreationDocumentIsAccount)
      {
        // Writes into the same event args, so its result replaces the false set above.
        CanExecuteCreateBoBillingPlan(sender, e);
      }
    }

    private void CreateBillingPlanExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm == null || vm.SelectedCreationDocumentRecord == null)
        return;

      var creationDocument = vm.SelectedCreationDocumentRecord;
      // Decides on the record itself at execution time, which takes precedence over the view model
      // flag.
      if (creationDocument.IsCreationDocument())
      {
        rmkModuleNavigator.ShowNewPlanDialog(creationDocument);
      }
      else if (vm.SelectedCreationDocumentIsAccount)
      {
        rmkModuleNavigator.ShowBoBilingPlanCreationDialog(creationDocument);
      }
    }

    /// <summary>
    /// Export and settings are available only while the plan preview component is active.
    /// </summary>
    private void CanExecuteExport(object sender, CanExecuteRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm != null)
      {
        if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent)
        {
          e.CanExecute = true;
          return;
        }
      }

      e.CanExecute = false;
    }

    private void ShowExportExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      // Relies on CanExecuteExport having required a non-null view model before the command can
      // run.
      var result = rmkModuleNavigator.ShowPrintOrExportSettingsDialog(vm.PrintOrExportViewModel);
      // The dialog returns a nullable bool, and only an explicit true triggers the export.
      if (result.HasValue && result.Value)
      {
        vm.PrintOrExport(vm.PrintOrExportViewModel);
      }
    }

    private void CanExecuteShowSettings(object sender, CanExecuteRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm != null)
      {
        if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent)
        {
          e.CanExecute = true;
          return;
        }
      }

      e.CanExecute = false;
    }

    private void ShowSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm != null)
      {
        // The settings are re-initialized before each show, so the dialog starts from their
        // current values.
        vm.PlanPreviewSettingsViewModel.InitializeSettings();
        rmkModuleNavigator.ShowPlanPreviewSettingsDialog(vm.PlanPreviewSettingsViewModel);
      }
    }

    /// <summary>
    /// On the preview component, exactly one selected row must have a DocumentId or an Id. On the
    /// creation component, the selected item's Id must be set and non-zero.
    /// </summary>
    private void CanExecuteDocument(object sender, CanExecuteRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm?.RmkPlanPreviewComponentViewModel == null)
      {
        e.CanExecute = false;
        return;
      }
      if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent
        && vm.RmkPlanPreviewComponentViewModel?.PlanDetailsSelected?.Count() == 1)
      {
        var firstPlan = vm.RmkPlanPreviewComponentViewModel?.PlanDetailsSelected.First();
        if (firstPlan?.DocumentId != null || firstPlan?.Id != null)
        {
          e.CanExecute = true;
          return;
        }
      }
      else if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanCreationComponent
        && vm.RmkPlanCreationComponentViewModel?.SelectedItem?.Id != null && vm.RmkPlanCreationComponentViewModel?.SelectedItem?.Id != 0)
      {
        e.CanExecute = true;
        return;
      }
      e.CanExecute = false;
    }

    /// <summary>
    /// W tej metodzie trzeba pamiętać, że na liście planów może znaleźć się rata VAT która nie jest zafakturowana. 
    /// Rata VAT może posiadać wypełnione pole DocumentId stąd mogą pojawić się danę niepoprawne
    /// </summary>
    private void DocumentExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Assumes a non-null view model and, on the preview component, a single selected row, as
      // CanExecuteDocument guarantees.
      var vm = GetParam<RmkMasterViewModel>(e);
      int? recordId = null;
      short? yearRecordId = null;

      if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent)
      {
        var planRecord = vm.RmkPlanPreviewComponentViewModel.PlanDetailsSelected.First();
        // When the focused cell is a billed installment cost, its billing document is opened
        // instead of the plan's source document; its year id must then have a value.
        var billingCost = vm.RmkPlanPreviewComponentViewModel.FocusedFieldValue as BillingInstallmentCost;
        if (billingCost != null && billingCost.IsBilled)
        {
          recordId = billingCost.BillingDocumentId;
          yearRecordId = billingCost.BillingDocumentYearId.Value;
        }
        else
        {
          recordId = planRecord.DocumentId;
          yearRecordId = planRecord.DocumentYearId;
        }


        // Reached when no billed cost supplied a document and the row has no DocumentId. The
        // opening-balance plan dialog is then shown in preview mode, which requires DocumentDate
        // and Amount to have values.
        if (planRecord.DocumentId == null && recordId == null)
        {
          rmkModuleNavigator.ShowBoBilingPlanCreationDialogForPreview(
            planRecord.ParentAccountNumber, planRecord.DocumentName, (DateTime)planRecord.DocumentDate,
            planRecord.Side, planRecord.Amount.Value);
          return;
        }
      }
      else if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanCreationComponent)
      {
        recordId = vm.RmkPlanCreationComponentViewModel.SelectedItem.DocumentId;
        yearRecordId = vm.RmkPlanCreationComponentViewModel.SelectedItem.DocumentYearId;
      }

      // Opens the document only when both ids are known; the remaining arguments are passed as
      // zero.
      if (yearRecordId != null && recordId != null)
        fkNavigator.OpenDocument((int)yearRecordId, 0, (int)recordId, 0);
    }

    private void CanExecutePrePayRmkPlan(object sender, CanExecuteRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      if (vm != null)
      {
        if (vm.CurrentPlanComponent == RmkPlanComponent.RmkPlanPreviewComponent)
        {
          if (vm.RmkPlanPreviewComponentViewModel?.PlanDetailsSelected != null)
          {
            // A null IsConfirmed counts as unconfirmed, so only confirmed rows with an empty
            // account number enable prepayment.
            if (vm.RmkPlanPreviewComponentViewModel.PlanDetailsSelected.Any(x => string.IsNullOrEmpty(x.AccountNumber) && (x.IsConfirmed.GetValueOrDefault()) == true))
            {
              e.CanExecute = true;
              return;
            }
          }
        }
      }
      e.CanExecute = false;
    }

    private async void PrePayRmkPlanExecutedAsync(object sender, ExecutedRoutedEventArgs e)
    {
      var vm = GetParam<RmkMasterViewModel>(e);
      // Uses the same filter as CanExecutePrePayRmkPlan, so the dialog receives exactly the rows
      // that enabled the command.
      var selectedPlanLines = vm.RmkPlanPreviewComponentViewModel.PlanDetailsSelected.Where(x => string.IsNullOrEmpty(x.AccountNumber) && (x.IsConfirmed.GetValueOrDefault()) == true).ToList();

      // Parsed as Any() ? (Min ?? first row's FirstMonth) : null. Min skips nulls, so it falls
      // back to the first row's FirstMonth only when no row has a FirstUnbilledMonth, and an empty
      // list gives null.
      var selectedStartDate = selectedPlanLines.Any() ? selectedPlanLines.Min(p => p.FirstUnbilledMonth)
        ?? selectedPlanLines[0].FirstMonth : null;

      // The preview is reloaded only when the dialog returns true.
      var shouldReload = rmkModuleNavigator.ShowBillingCreationDialog(selectedPlanLines, selectedStartDate);
      if (shouldReload.HasValue && shouldReload.Value)
        await vm.RmkPlanPreviewComponentViewModel.ReloadAsync();
    }

    /// <summary>
    /// Switching to the plan list is always allowed.
    /// </summary>
    private void CanExecuteSwitchToBillingPlanListView(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void SwitchToBillingPlanListViewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // The page view is recorded before navigation, and a failure there does not stop the switch.
      SaveTelemetry();
      rmkModuleNavigator.SwitchToRmkPlanPreviewView();
    }
    private void SaveTelemetry()
    {
      try
      {
        // Reading Value creates the service the first time; an exception from creating it or from
        // tracking is caught below and logged.
        telemetryLimitedService.Value.TrackLimitedQuantityPageView("Raporty - Dokumenty - RMK - Przeglądanie");
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, ex.Message);
      }
    }

    /// <summary>
    /// Configuring RMK accounts is always allowed.
    /// </summary>
    private void CanExecuteRmkAccounts(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void RmkAccountsExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      rmkModuleNavigator.ShowConfigureRmkAccountsDialog();
    }

    /// <summary>
    /// Switching to the plan creation view is always allowed.
    /// </summary>
    private void CanSwitchToCreateBillingPlanView(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void SwitchToCreateBillingPlanViewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      rmkModuleNavigator.SwitchToRmkPlanCreationView();
    }


    /// <summary>
    /// Left empty because the registrations are made directly on the Unity container in
    /// ConfigureContainer during OnInitialized.
    /// </summary>
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }

    /// <summary>
    /// The numeric values matter, because IsVisibleShowBillingPlanCommand compares modes with &lt;.
    /// </summary>
    private enum CommandPanelMode
    {
      Default = 0,
      ForViewPlan = 1,
      ForEditPlan = 2,
    }
  }
}
