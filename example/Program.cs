/*
 * Seeds an in-memory database with one financial year, makes it current, and adds three documents
 * with one record each. It then registers the database, a shell window and host services in a
 * Unity container. Finally it resolves and initializes the RMK module and runs WPF with the shell
 * as the main window.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Sage.PL.RMK.Module;
using Sage.PL.Shell;
using System.Windows;
namespace Sage.PL.RMK.Example;
public static class Program
{
  [STAThread]
  public static void Main()
  {
    // The loop below gives document i a date in month 3·i and an amount of 1200·i, so the
    // documents fall in months 3, 6 and 9 with amounts 1200, 2400 and 3600.
    var db = new FkDatabase { Years = { new FinancialYear { Id = 1, BeginDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 12, 31) } }, CurrentYearId = 1 };
    for (var i = 1; i <= 3; i++)
      db.Documents.Add(new FkDocument { Id = i, YearId = 1, Name = "FV " + i, Date = new DateTime(2026, i * 3, 10), Records = { new FkRecord { Id = i, AccountNumber = "640-0" + i, Amount = 1200 * i } } });
    var shell = new ShellWindow();
    var container = new UnityContainer().RegisterInstance(db).RegisterType(typeof(ILogger<>), typeof(NullLogger<>));
    // Each object is registered under every interface it implements whose namespace starts with
    // "Sage.PL". Module classes that depend on those interfaces therefore receive these same
    // instances.
    foreach (var service in new object[] { db, shell, new HostServices(db) })
      foreach (var type in service.GetType().GetInterfaces().Where(t => t.Namespace.StartsWith("Sage.PL")))
        container.RegisterInstance(type, service);
    container.Resolve<RmkModule>().OnInitialized(null);
    new Application().Run(shell);
  }
}
