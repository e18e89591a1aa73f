/*
 * Renders the Terms of Service acceptance page at /AcceptTos and sends the user's acceptance to
 * the server. On initialization it takes the injected authentication provider as a
 * UserAuthenticationProvider, refreshes its state and redirects to /BotSessions if AcceptedTos is
 * already true. The checkbox is bound to IsTermsAccepted, which also enables the button. Clicking
 * the button posts an AcceptTosRequest, passes a successful response body to UpdateToken or shows
 * a failed one as a critical message, then navigates or alerts depending on the provider's
 * AcceptedTos flag.
 */
using KryptonWeb.Client.Modules;
using KryptonWeb.Client.Services;
using KryptonWeb.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Solutaris.InfoWARE.ProtectedBrowserStorage.Services;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace KryptonWeb.Client.Shared
{
    [Route("/AcceptTos")]
    public class AcceptTos : ComponentBase
    {
        /// <summary>
        /// Emitted as raw markup on every render, so the body rule styles the whole document. The
        /// pulsate animation alternates between a tighter and a wider green text-shadow on
        /// .krypton-text.
        /// </summary>
        private const string PageStyle = """
<style>
    body {
        background: linear-gradient(135deg, #1a1f2e, #0d1017);
        color: #e0e0e0;
        font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif;
    }
    .container {
        max-width: 600px;
    }
    .card {
        background: linear-gradient(145deg, #1d2235, #161c2b);
        border: 1px solid #2E7D32;
        border-radius: 15px;
        box-shadow: 0 10px 20px rgba(0, 0, 0, 0.2), 0 6px 6px rgba(0, 0, 0, 0.1);
    }
    .card-header {
        background: linear-gradient(145deg, rgba(76, 175, 80, 0.2), rgba(76, 175, 80, 0.1));
        border-bottom: 1px solid #2E7D32;
        color: #81C784;
        font-weight: bold;
        border-top-left-radius: 15px;
        border-top-right-radius: 15px;
    }
    .btn-primary {
        background-color: #4CAF50;
        border-color: #4CAF50;
    }
    .btn-primary:hover {
        background-color: #45a049;
        border-color: #45a049;
    }
    .krypton-text {
        font-family: 'Arial', sans-serif;
        font-size: 2.5rem;
        font-weight: bold;
        text-transform: uppercase;
        color: #4CAF50;
        text-shadow: 
            0 0 5px #4CAF50,
            0 0 10px #4CAF50,
            0 0 15px #4CAF50,
            0 0 20px #4CAF50;
        letter-spacing: 5px;
        animation: pulsate 1.5s infinite alternate;
        margin-bottom: 20px;
    }
    @keyframes pulsate {
        100% {
            text-shadow: 
                0 0 5px #4CAF50,
                0 0 10px #4CAF50,
                0 0 15px #4CAF50,
                0 0 20px #4CAF50,
                0 0 35px #4CAF50;
        }
        0% {
            text-shadow: 
                0 0 2px #4CAF50,
                0 0 5px #4CAF50,
                0 0 10px #4CAF50,
                0 0 15px #4CAF50;
        }
    }
</style>
""";

        /// <summary>
        /// Set only in OnInitializedAsync, and only when the injected AuthProvider is a
        /// UserAuthenticationProvider; AcceptTerms reads it.
        /// </summary>
        private UserAuthenticationProvider? UserProvider;
        /// <summary>
        /// Starts false, so the button is disabled until the checkbox is ticked.
        /// </summary>
        private bool IsTermsAccepted { get; set; }

        [Inject]
        private MessageModule MessageModule { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        [Inject]
        private AuthenticationStateProvider AuthProvider { get; set; }
        [Inject]
        private IIWSessionStorageService StorageService { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders
        /// when diffing; they must stay constant per position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Accept Terms of Service - Krypton")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.AddMarkupContent(4, PageStyle + "\n\n");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "container mt-5");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row justify-content-center");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-md-12");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "card shadow");
            builder.AddMarkupContent(13, "<div class=\"card-header\"><h2 class=\"text-center mb-0\">Terms of Service</h2></div>\n");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "card-body text-center");
            builder.AddMarkupContent(16, "<h1 class=\"krypton-text\">Krypton</h1>\n");
            builder.AddMarkupContent(17, "<p class=\"lead mb-4\">To use our services, you need to accept our Terms of Service.</p>\n");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "form-check text-start mb-4");
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "class", "form-check-input");
            builder.AddAttribute(22, "type", "checkbox");
            builder.AddAttribute(23, "id", "acceptTerms");
            // Two-way binding: checked is formatted from IsTermsAccepted, onchange writes the new
            // value back, and SetUpdatesAttributeName marks checked as the attribute that event
            // updates.
            builder.AddAttribute(24, "checked", BindConverter.FormatValue(IsTermsAccepted));
            builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this, value => IsTermsAccepted = value, IsTermsAccepted));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n");
            // for="acceptTerms" ties label clicks to the checkbox; the link opens /Tos in a new
            // tab.
            builder.AddMarkupContent(27, "<label class=\"form-check-label\" for=\"acceptTerms\">\n    I have read and agree to the <a href=\"/Tos\" target=\"_blank\">Terms of Service</a></label>");
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n");

            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "class", "btn btn-primary btn-lg");
            // Binding the callback to this component makes it re-render after AcceptTerms
            // completes.
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcceptTerms));
            // A false value omits the disabled attribute, so the button is enabled once the box is
            // ticked.
            builder.AddAttribute(32, "disabled", !IsTermsAccepted);
            builder.AddMarkupContent(33, "\n    Accept and Continue\n");
            builder.CloseElement();

            // These five closes end, in order, card-body, card, col-md-12, row and container.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Reports the checkbox value to the server, refreshes the local token and then decides
        /// between navigation and an alert.
        /// </summary>
        private async Task AcceptTerms()
        {
            // Accept carries the current checkbox value, which is true whenever the button is
            // clickable.
            var json = JsonConvert.SerializeObject(new AcceptTosRequest { Accept = IsTermsAccepted });
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await UserProvider.GetHttpClient().PostAsync("api/auth/AcceptTos", content);

            // On success the response body is handed to UpdateToken; on failure the body text is
            // shown through FireCritical.
            if (response.IsSuccessStatusCode)
            {
                // Update local authentication state
                await UserProvider.UpdateToken(await response.Content.ReadAsStringAsync());
            }
            else
            {
                MessageModule.FireCritical(await response.Content.ReadAsStringAsync());
            }

            // Checked after either branch, so a failed request still falls through to the alert
            // unless AcceptedTos was already true.
            if (UserProvider.AcceptedTos == true)
            {
                // forceLoad false navigates client-side without reloading the page, keeping
                // in-memory state.
                NavigationManager.NavigateTo("/BotSessions", forceLoad: false);
            }
            else
            {
                // Shows a browser alert through JS interop.
                await JSRuntime.InvokeVoidAsync("alert", "Please accept the Terms of Service to continue.");
            }
        }

        /// <summary>
        /// Redirects users who have already accepted so they never see this page.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // If the provider is any other type, UserProvider stays null and no redirect happens.
            if (AuthProvider is UserAuthenticationProvider provider)
            {
                UserProvider = provider;
                // The returned state is discarded; the call runs before AcceptedTos is read.
                await UserProvider.GetAuthenticationStateAsync();
                if (UserProvider.AcceptedTos == true)
                {
                    NavigationManager.NavigateTo("/BotSessions", forceLoad: false);
                }
            }
        }
    }
}
