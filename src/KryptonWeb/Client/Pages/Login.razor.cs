/*
 * Renders a sign-in form bound to Username and Password and, on click, posts them as JSON to the
 * server. On a refusal the response body is shown as an error toast. On success the body is handed
 * to the authentication provider as the token, and the user is sent on to the terms page.
 */
using System.Text;
using KryptonWeb.Client.Modules;
using KryptonWeb.Client.Services;
using KryptonWeb.Client.Shared;
using KryptonWeb.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;

namespace KryptonWeb.Client.Pages;

/// <summary>
/// Signs the user in: the server answers api/auth/Login with the token, or with the reason it
/// refused.
/// </summary>
[Route("/")]
[Layout(typeof(MainLayout))]
public class Login : ComponentBase
{
    [Inject]
    private HttpClient HttpClient { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthProvider { get; set; }

    [Inject]
    private MessageModule MessageModule { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Starts empty, so the bound input never gets null and an untouched field is sent as an empty
    /// string.
    /// </summary>
    private string Username { get; set; } = "";

    private string Password { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Sign in - Krypton")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container mt-5");
        builder.AddMarkupContent(5, "<h2>Sign in</h2>\n");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "id", "username");
        builder.AddAttribute(8, "class", "form-control mb-2");
        builder.AddAttribute(9, "placeholder", "User name");
        // The value attribute, the onchange binder and SetUpdatesAttributeName together make a
        // two-way binding; the field is updated when the input changes, not on each keystroke.
        builder.AddAttribute(10, "value", Username);
        builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, value => Username = value, Username));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "id", "password");
        builder.AddAttribute(14, "type", "password");
        builder.AddAttribute(15, "class", "form-control mb-2");
        builder.AddAttribute(16, "placeholder", "Password");
        builder.AddAttribute(17, "value", Password);
        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => Password = value, Password));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "id", "sign-in");
        builder.AddAttribute(21, "class", "btn btn-primary");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignIn));
        builder.AddContent(23, "Sign in");
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task SignIn()
    {
        var json = JsonConvert.SerializeObject(new LoginRequest { Username = Username, Password = Password });
        // The relative path is resolved against the HttpClient's base address.
        var response = await HttpClient.PostAsync("api/auth/Login", new StringContent(json, Encoding.UTF8, "application/json"));
        // The body is read before the status check because both branches use it: as the refusal
        // text or as the token.
        var body = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            // Returns without touching the provider or navigating.
            MessageModule.FireCritical(body);
            return;
        }

        // The cast throws if the registered provider is of another type; the raw body is passed as
        // the token.
        await ((UserAuthenticationProvider)AuthProvider).UpdateToken(body);

        // AcceptTos sends users who already accepted on to the sessions page.
        NavigationManager.NavigateTo("/AcceptTos");
    }
}
