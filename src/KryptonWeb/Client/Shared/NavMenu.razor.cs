/*
 * Renders the dark top navigation bar: a brand link to the app root and one NavLink to the bot
 * sessions page. Unlike a plain anchor, NavLink adds its active class when the current address
 * matches its href, so the entry is highlighted while that page is open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace KryptonWeb.Client.Shared;

public class NavMenu : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "navbar navbar-dark bg-dark px-3");
        builder.AddMarkupContent(2, "<a class=\"navbar-brand\" href=\"\">Krypton</a>\n");
        builder.OpenComponent<NavLink>(3);
        builder.AddAttribute(4, "class", "nav-link");
        builder.AddAttribute(5, "href", "BotSessions");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(link => link.AddContent(7, "Bot sessions")));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
