/*
 * Defines the module's routed UI commands as shared static fields, one per menu label. The shell
 * registers and binds these fields.
 */
using System.Windows.Input;
namespace Sage.PL.RMK.ApplicationLayer.Commands;
public static class RmkUICommands
{
  public static readonly RoutedUICommand
    SwitchToCreateBillingPlanView = Create("Tworzenie planów"),
    SwitchToBillingPlanListView = Create("Lista planów"),
    RmkAccounts = Create("Konta RMK"),
    CreateBillingPlan = Create("Nowy plan"),
    CreateBoBillingPlan = Create("Nowy plan z BO konta"),
    PreviewBillingPlan = Create("Podgląd planu"),
    EditBillingPlan = Create("Edycja planu"),
    DimensionBillingPlan = Create("Wymiarowanie"),
    PrePayRmkPlan = Create("Rozliczenie do okresu"),
    Document = Create("Dokument"),
    Settings = Create("Ustawienia"),
    Export = Create("Eksport");

  /// <summary>
  /// The label serves as both display text and command name, and this class is the owner type.
  /// </summary>
  private static RoutedUICommand Create(string text) => new RoutedUICommand(text, text, typeof(RmkUICommands));
}
