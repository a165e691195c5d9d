using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// A slot an item view can be dropped on: the kind of item it takes and where the item sits.
/// </summary>
public class CraftyDDContainer : MonoBehaviour
{
	public Item.EquipType type;
	public Vector2 itemOffset;
}
