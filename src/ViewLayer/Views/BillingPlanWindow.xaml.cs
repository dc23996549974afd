/*
 * Code-behind of the plan dialog. Its buttons call the view model and then close with a true
 * result, which the navigator answers by reloading the lists.
 */
using System.Windows;
namespace Sage.PL.RMK.ViewLayer.Views;
public partial class BillingPlanWindow : Window
{
  public BillingPlanWindow()
  {
    InitializeComponent();
  }

  private BillingPlanViewModel ViewModel => (BillingPlanViewModel)DataContext;
  private void Confirm_Click(object sender, RoutedEventArgs e) => SendAndClose(ViewModel.Confirm);
  private void Delete_Click(object sender, RoutedEventArgs e) => SendAndClose(ViewModel.Delete);
  private void Unlock_Click(object sender, RoutedEventArgs e) => SendAndClose(ViewModel.Unlock);

  private void Save_Click(object sender, RoutedEventArgs e)
  {
    // A failed validation leaves the window open so that the user can correct the inputs.
    if (ViewModel.Save())
      DialogResult = true;
  }

  private void SendAndClose(Action send)
  {
    send();
    DialogResult = true;
  }
}
