/*
 * Guards and opens plan dimensioning. The two checks cover a permission and a module licence, and
 * each shows an error when it fails. The window is opened on a fresh view model, and the plans are
 * saved only when the window closes with OK.
 */
using Sage.PL.FK.Api.ApplicationLayer.Resources;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.OnlineLicencing.Interfaces;
using Sage.PL.RMK.ViewLayer.Views;
using Sage.PL.Users.Interfaces.Services;
using System.Windows;
namespace Sage.PL.RMK.ViewLayer.Services;
public class DimensionHelper : IBillingPlanDimensioningUIService
{
  private readonly IUnityContainer container;

  public DimensionHelper(IUnityContainer container)
  {
    this.container = container;
    // Each construction replaces the static Instance, so the navigator uses the most recently
    // built helper.
    Instance = this;
  }

  public static DimensionHelper Instance { get; private set; }

  /// <summary>
  /// Services are resolved from the container on each call.
  /// </summary>
  public bool VerfiyPermision() => Allowed(container.Resolve<IPermissionsManager>().HasPermission("RMK.Wymiarowanie"), "Brak uprawnień do wymiarowania planów RMK.");

  public bool VerifyLicence() => Allowed(container.Resolve<IFunctionalitiesService>().IsModuleFunctionalityAvailable(container.Resolve<IModuleLicenceCodeProvider>().ModuleLicenceCode, "Wymiary"), Resources.FunctionalityNotAvailable);

  public void ShowDimensioningWindow(IList<BillingPlanId> ids, object owner)
  {
    var viewModel = container.Resolve<DimensioningViewModel>();
    viewModel.Initialize(ids);
    // An owner that is not a Window becomes null. Any result other than true discards the edits.
    if (new DimensioningWindow { DataContext = viewModel, Owner = owner as Window }.ShowDialog() == true)
      viewModel.Save();
  }

  private bool Allowed(bool allowed, string message)
  {
    if (!allowed)
      container.Resolve<IShowMessage>().ShowError(message, null);
    return allowed;
  }
}
