/*
 * Turns a text into a short SweetAlert2 toast in the top-end corner. FireCritical passes errors
 * through HandleMessage, which builds one set of options and fires it through the injected
 * service. The toast has no confirm button and a progress bar for its 3000 ms timer.
 */
using CurrieTechnologies.Razor.SweetAlert2;

namespace KryptonWeb.Client.Modules;

/// <summary>
/// Shows toasts as MinimapModules.FireCritical does, with the icon of the message's kind.
/// </summary>
public class MessageModule
{
    public enum TypeOfMessage
    {
        Success,
        Error
    }

    private readonly SweetAlertService _swal;

    public MessageModule(SweetAlertService swal)
    {
        _swal = swal;
    }

    public Task FireCritical(string error)
    {
        return HandleMessage(error, TypeOfMessage.Error);
    }

    /// <summary>
    /// Only Success gets the success icon; any other kind shows the error icon.
    /// </summary>
    public async Task HandleMessage(string message, TypeOfMessage type)
    {
        _ = await _swal.Mixin(new SweetAlertOptions
        {
            Text = message,
            Icon = type == TypeOfMessage.Success ? SweetAlertIcon.Success : SweetAlertIcon.Error,
            Position = SweetAlertPosition.TopEnd,
            ShowConfirmButton = false,
            TimerProgressBar = true,
            Timer = 3000,
            Toast = true
        }).FireAsync();
    }
}
