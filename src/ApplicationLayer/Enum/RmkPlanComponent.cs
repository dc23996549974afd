/*
 * Selects which of the master view's two plan panels is shown.
 */
namespace Sage.PL.RMK.ApplicationLayer.Enum;
public enum RmkPlanComponent
{
  RmkPlanCreationComponent,
  RmkPlanPreviewComponent
}
