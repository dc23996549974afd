/*
 * Main view of the module: it takes the master view model as its data context and copies the plan
 * grid's selected rows into the preview model's selection.
 */
using System.Windows.Controls;
namespace Sage.PL.RMK.ViewLayer.Views;
public partial class RmkMasterView : UserControl
{
  public RmkMasterView(RmkMasterViewModel viewModel)
  {
    InitializeComponent();
    DataContext = viewModel;
  }

  private void PlansGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    ((RmkMasterViewModel)DataContext).RmkPlanPreviewComponentViewModel.PlanDetailsSelected = PlansGrid.SelectedItems.Cast<BillingPlanPreviewRecord>().ToList();
  }
}
