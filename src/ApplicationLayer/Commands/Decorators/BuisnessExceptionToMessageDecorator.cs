/*
 * Wraps a command handler so that a BusinessException it throws is shown as an error message and
 * swallowed; any other exception still reaches the caller.
 */
namespace Sage.PL.RMK.ApplicationLayer.Commands.Decorators;
public class BuisnessExceptionToMessageDecorator<TCommand>(IBusinessCommandHandler<TCommand> handler) : IBusinessCommandHandler<TCommand> where TCommand : IBusinessCommand
{
  [Dependency]
  public IShowMessage ShowMessage { get; set; }

  public void Handle(TCommand command)
  {
    try
    {
      handler.Handle(command);
    }
    catch (BusinessException ex)
    {
      ShowMessage.ShowError(ex.Message, null);
    }
  }
}
