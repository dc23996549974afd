/*
 * Runs plan validation and shows any errors together in one message, one per line; it returns true
 * only when there were none.
 */
namespace Sage.PL.RMK.ViewLayer.Services;
public class CheckErrorsUIService(ICheckErrorsService checkErrorsService, IShowMessage showMessage) : ICheckErrorsUIService
{
  public bool Check(string documentName, DateTime documentDate, decimal amount, DateTime firstMonth, int months)
  {
    var errors = checkErrorsService.GetErrors(documentName, documentDate, amount, firstMonth, months);
    if (errors.Count > 0)
      showMessage.ShowError(string.Join(Environment.NewLine, errors), null);
    return errors.Count == 0;
  }
}
