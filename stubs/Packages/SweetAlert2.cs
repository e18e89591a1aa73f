// Stand-in for the NuGet package CurrieTechnologies.Razor.SweetAlert2, which is not served here.
// Only the members this project calls; the toast itself is shown by the npm package sweetalert2
// (window.Swal), which index.html loads.
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace CurrieTechnologies.Razor.SweetAlert2;

public enum SweetAlertIcon { Success, Error }

public enum SweetAlertPosition { TopEnd }

public enum SweetAlertTheme { Dark }

public class SweetAlertServiceOptions
{
    public SweetAlertTheme Theme { get; set; }
}

public class SweetAlertOptions
{
    public string? Text { get; set; }
    public SweetAlertIcon? Icon { get; set; }
    public SweetAlertPosition? Position { get; set; }
    public bool? ShowConfirmButton { get; set; }
    public bool? TimerProgressBar { get; set; }
    public int? Timer { get; set; }
    public bool? Toast { get; set; }
}

/// <summary>
/// The stub's result has no members, unlike the package's, which tells whether the alert was
/// confirmed, denied or dismissed and carries its value.
/// </summary>
public class SweetAlertResult
{
}

public class SweetAlertService
{
    private readonly IJSRuntime _jsRuntime;
    private readonly SweetAlertServiceOptions _options;

    public SweetAlertService(IJSRuntime jsRuntime, SweetAlertServiceOptions options)
    {
        _jsRuntime = jsRuntime;
        _options = options;
    }

    public SweetAlertMixin Mixin(SweetAlertOptions options)
    {
        return new SweetAlertMixin(_jsRuntime, new Dictionary<string, object?>
        {
            ["theme"] = JsName(_options.Theme),
            ["text"] = options.Text,
            ["icon"] = JsName(options.Icon),
            ["position"] = JsName(options.Position),
            ["showConfirmButton"] = options.ShowConfirmButton,
            ["timerProgressBar"] = options.TimerProgressBar,
            ["timer"] = options.Timer,
            ["toast"] = options.Toast
        });
    }

    // TopEnd becomes "top-end", as sweetalert2 names its values.
    private static string? JsName(Enum? value)
    {
        return value is null ? null : Regex.Replace(value.ToString(), "(?<!^)([A-Z])", "-$1").ToLowerInvariant();
    }
}

public class SweetAlertMixin
{
    private readonly IJSRuntime _jsRuntime;
    private readonly Dictionary<string, object?> _options;

    public SweetAlertMixin(IJSRuntime jsRuntime, Dictionary<string, object?> options)
    {
        _jsRuntime = jsRuntime;
        _options = options;
    }

    /// <summary>
    /// Completes when sweetalert2 closes the alert.
    /// </summary>
    public async Task<SweetAlertResult> FireAsync()
    {
        return await _jsRuntime.InvokeAsync<SweetAlertResult>("Swal.fire", _options);
    }
}

public static class SweetAlertServiceCollectionExtensions
{
    public static IServiceCollection AddSweetAlert2(this IServiceCollection services, Action<SweetAlertServiceOptions> configure)
    {
        var options = new SweetAlertServiceOptions();
        configure(options);
        return services.AddSingleton(options).AddScoped<SweetAlertService>();
    }
}
