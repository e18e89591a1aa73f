/*
 * Lays out each page as a "page" div holding NavMenu and a main element that renders the current
 * page's Body.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace KryptonWeb.Client.Shared;

public class MainLayout : LayoutComponentBase
{
    /// <summary>
    /// Added without a value to both the div and main elements, so style rules selecting on this
    /// attribute match them.
    /// </summary>
    private const string ScopeAttribute = "b-nerw8d9mgz";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenComponent<NavMenu>(3);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n    ");
        builder.OpenElement(5, "main");
        builder.AddAttribute(6, ScopeAttribute);
        // Body is the content of the page that uses this layout.
        builder.AddContent(7, Body);
        builder.CloseElement();
        builder.CloseElement();
    }
}
