using PRIVIVAN.Model;

/// <summary>
/// Another hero's portrait: an item dropped on it goes to that hero.
/// </summary>
public class CraftyDDCharacter : CraftyDDContainer
{
	public PlayerCharacter character;
}
