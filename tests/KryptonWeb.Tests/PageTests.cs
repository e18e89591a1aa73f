/*
 * Renders the client pages with bUnit, using the helpers inherited from PanelTest, and walks the
 * user flows end to end. It covers signing in, accepting the terms, steering the bot, a refused
 * socket sign-in and the minimap. Replies arrive asynchronously, so most checks go through
 * WaitForAssertion or Eventually. Steps within a test run in order because each relies on the
 * server state the step before left.
 */
using Bunit;
using KryptonWeb.Client.Pages;
using KryptonWeb.Client.Shared;
using Xunit;

namespace KryptonWeb.Tests;

public class PageTests : PanelTest
{
    /// <summary>
    /// Upper bound for each WaitForAssertion: a check fails only if it still does not hold after
    /// ten seconds.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task SignInShowsARefusalThenGoesOnToTheTerms()
    {
        Assert.False((await Provider.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);
        var page = Render<Login>();
        page.Find("#username").Change("demo");
        page.Find("#password").Change("wrong");
        await page.Find("#sign-in").ClickAsync(new());
        // A wrong password leaves exactly one toast, holding the server's refusal text.
        page.WaitForAssertion(() => Assert.Equal("Wrong user name or password", Assert.Single(Toasts)), Wait);

        page.Find("#password").Change("demo");
        await page.Find("#sign-in").ClickAsync(new());
        page.WaitForAssertion(() => Assert.EndsWith("/AcceptTos", Navigation.Uri), Wait);
        var state = await Provider.GetAuthenticationStateAsync();
        Assert.Equal("demo", state.User.Identity!.Name);
        // Signing in alone does not mark the terms as accepted.
        Assert.False(Provider.AcceptedTos);
    }

    [Fact]
    public async Task AcceptingTheTermsGoesOnToTheSessions()
    {
        await SignIn("demo");
        var page = Render<AcceptTos>();
        page.Find("#acceptTerms").Change(true);
        await page.Find("button").ClickAsync(new());
        page.WaitForAssertion(() => Assert.EndsWith("/BotSessions", Navigation.Uri), Wait);
        Assert.True(Provider.AcceptedTos);

        // A user who accepted before is sent on at once.
        await SignIn("idle");
        // Navigating first sets the address to /AcceptTos, so the check below passes only if the
        // render itself moves it on; it is checked at once, without waiting.
        Navigation.NavigateTo("/AcceptTos");
        Render<AcceptTos>();
        Assert.EndsWith("/BotSessions", Navigation.Uri);
    }

    [Fact]
    public async Task SessionsShowTheAccountsAndSteerTheBot()
    {
        await SignIn("demo");
        var page = Render<BotSessions>();
        // Three accounts give three canvases once the accounts arrive over the socket.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("canvas").Count), Wait);
        Eventually(() => Drawings("Pilot1").Last().Contains("\"State\":\"Started\""));
        Assert.Equal("Bot is online", page.Find("#bot-status").TextContent);

        Click(page, () => page.Find("#toggle-bot"), "Bot stopped!");
        page.WaitForAssertion(() => Assert.Equal("Bot is offline", page.Find("#bot-status").TextContent), Wait);
        // With the bot stopped, starting an account is refused; after the bot starts, the same
        // button succeeds, so the order of these clicks matters.
        Click(page, () => AccountButton(page, "Pilot1", "Start"), "Failed to start account");
        Click(page, () => page.Find("#toggle-bot"), "Bot started!");
        Click(page, () => AccountButton(page, "Pilot1", "Start"), "Account was Started successfully");
        Click(page, () => AccountButton(page, "Pilot1", "Pause"), "Account was Paused successfully");
        Eventually(() => Drawings("Pilot1").Last().Contains("\"State\":\"Paused\""));

        // Opened again on the same socket, the page still shows the accounts.
        await DisposeComponentsAsync();
        // The count taken before the new render lets the check below prove that this page drew
        // Pilot3 itself.
        var drawn = Drawings("Pilot3").Count;
        page = Render<BotSessions>();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("canvas").Count), Wait);
        Eventually(() => Drawings("Pilot3").Count > drawn);

        await AccountButton(page, "Pilot3", "Minimap").ClickAsync(new());
        Assert.Equal("Pilot3", Storage.Items["username"]);
        Assert.EndsWith("/Minimap", Navigation.Uri);
    }

    [Fact]
    public async Task RefusedSocketSignInShowsTheReasonAndCloses()
    {
        await SignIn("demo");
        // An extra character breaks the token's signature, so the socket refuses the sign-in.
        Storage.Items["token"] = (string)Storage.Items["token"]! + "x";
        var page = Render<BotSessions>();
        page.WaitForAssertion(() => Assert.Contains("Signature validation failed", Assert.Single(Toasts)), Wait);
        page.WaitForAssertion(() => Assert.False(Provider.GetWebSocketService().IsConnected()), Wait);
        // The socket never signed in, so the toggle stays disabled.
        Assert.True(page.Find("#toggle-bot").HasAttribute("disabled"));
    }

    [Fact]
    public async Task MinimapFollowsTheChosenAccount()
    {
        await SignIn("demo");
        Storage.Items["username"] = "Pilot2";
        var page = Render<Minimap>();
        page.WaitForAssertion(() => Assert.Equal(["Pilot1", "Pilot2"], page.FindAll(".nav-link").Select(a => a.TextContent)), Wait);
        // Hades is half the default size.
        page.WaitForAssertion(() => Assert.Contains("\"MapX\":10550,\"MapY\":6550", Drawings("Pilot2").Last()), Wait);

        await page.Find("#tab-Pilot1-header").ClickAsync(new());
        Assert.Equal("Pilot1", Storage.Items["username"]);
        // Pilot1's map is twice the size of Pilot2's Hades map: 21100 by 13100 against 10550 by
        // 6550.
        page.WaitForAssertion(() => Assert.Contains("\"MapX\":21100,\"MapY\":13100", Drawings("Pilot1").Last()), Wait);
        page.WaitForAssertion(() => page.Find("canvas#Pilot1"), Wait);

        // Clicking the canvas moves it into the full-screen wrapper, and clicking again puts it
        // back in the scaled one.
        await page.Find("canvas").ClickAsync(new());
        Assert.NotNull(page.Find(".fullScreenCanvas canvas#Pilot1"));
        await page.Find("canvas").ClickAsync(new());
        Assert.NotNull(page.Find(".canvasscale canvas#Pilot1"));

        // Leaving forgets the choice.
        await DisposeComponentsAsync();
        Assert.False(Storage.Items.ContainsKey("username"));
    }

    [Fact]
    public async Task MinimapSendsUsersWithoutRunningAccountsBack()
    {
        // With no user signed in, the render sends the browser straight on to /BotSessions.
        Render<Minimap>();
        Assert.EndsWith("/BotSessions", Navigation.Uri);

        await SignIn("idle");
        Storage.Items["username"] = "Pilot1";
        Navigation.NavigateTo("/Minimap");
        var page = Render<Minimap>();
        // The idle user has no running accounts, so a toast says so and the page goes back to
        // /BotSessions.
        page.WaitForAssertion(() => Assert.Contains("No running accounts!", Toasts), Wait);
        Assert.EndsWith("/BotSessions", Navigation.Uri);
    }

    /// <summary>
    /// Finds the account block by its heading and the button by its text; Single throws when none
    /// or several match, which fails the test.
    /// </summary>
    private static AngleSharp.Dom.IElement AccountButton(IRenderedComponent<BotSessions> page, string account, string text)
    {
        return page.FindAll(".account").Single(a => a.QuerySelector("h5")!.TextContent == account)
            .QuerySelectorAll("button").Single(b => b.TextContent == text);
    }

    /// <summary>
    /// Clicks again when a render from the socket replaced the button in between.
    /// </summary>
    private void Click(IRenderedComponent<BotSessions> page, Func<AngleSharp.Dom.IElement> button, string toast)
    {
        page.WaitForAssertion(() => button().Click(), Wait);
        // Only the latest toast is compared, so toasts from earlier steps do not matter.
        page.WaitForAssertion(() => Assert.Equal(toast, Toasts.Last()), Wait);
    }
}
