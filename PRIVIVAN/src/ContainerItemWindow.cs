using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// The window of a container's items (a chest, the ground) beside the character screen, with the
/// slots its items take against the slots it has.
/// </summary>
public class ContainerItemWindow : MonoBehaviour
{
	public static ContainerItemWindow inst;

	public bool isVisible;
	public ItemSet content = new ItemSet();
	public int maxSlots;
	public UILabel limits;

	void Awake()
	{
		inst = this;
	}

	public void UpdateLimits()
	{
		limits.text = content.ContainerCount + "/" + maxSlots;
	}
}
