/*
 * Request body holding whether the user accepts the terms.
 */
namespace KryptonWeb.Shared.Models;

public class AcceptTosRequest
{
    public bool Accept { get; set; }
}
