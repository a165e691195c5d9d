using UnityEngine;

/// <summary>
/// A window that opens and closes.
/// </summary>
public class WindowControl : MonoBehaviour
{
	public void showWindow()
	{
		gameObject.SetActive(true);
	}

	public void hideWindow()
	{
		gameObject.SetActive(false);
	}

	public virtual void closeWindow()
	{
		hideWindow();
	}
}
