using System.Windows;
using System.Windows.Markup;
namespace Sage.PL.RMK.ViewLayer.Views;
// Loads the derived dialog's XAML; OK closes it with true for the caller to act on.
public class DialogWindow : Window
{
  public DialogWindow()
  {
    ((IComponentConnector)this).InitializeComponent();
  }

  protected void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
