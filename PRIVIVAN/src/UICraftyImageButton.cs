/// <summary>
/// An image button with a caption label; a disabled button can't be pressed.
/// </summary>
public class UICraftyImageButton : UnityEngine.MonoBehaviour
{
	public UILabel targetLabel;
	public bool isEnabled { get; set; } = true;
}
