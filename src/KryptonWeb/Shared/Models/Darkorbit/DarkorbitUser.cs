namespace KryptonWeb.Shared.Models.Darkorbit;

/// <summary>
/// One game account as the server reports it; MapX and MapY are the map size, PositionX and
/// PositionY the ship's position on it, both in game units.
/// </summary>
public class DarkorbitUser
{
    public UserData UserData { get; set; } = new UserData();

    public string MapName { get; set; }

    public int MapX { get; set; }
    public int MapY { get; set; }

    public int PositionX { get; set; }
    public int PositionY { get; set; }

    public string State { get; set; }
}
