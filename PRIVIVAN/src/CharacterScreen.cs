using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// The inventory screen of one hero: its slot containers show the hero's items, and a move made
/// on the screen is applied to the hero. Containers are named after the slots they show: the
/// backpack slots by their slot name ("inventory01"), the equipment slots with the prefix "et_"
/// ("et_weapon"), the slots of the container window beside it with the prefix "container"
/// ("container01"); an item there is an entry of the window's content under its slot's name.
/// </summary>
public class CharacterScreen : MonoBehaviour
{
	public enum UpdateItemReturn { movenormal, moveback, delete, noaction }

	public static CharacterScreen mInst;

	public PlayerCharacter playerChar;
	public CraftyDDContainer[] containers;
	/// <summary>Receives the drag broadcasts of the item views.</summary>
	public GameObject ddReceiver;

	readonly List<CraftyDDItem> views = new List<CraftyDDItem>();

	void Awake()
	{
		mInst = this;
	}

	public static string SlotOf(CraftyDDContainer c)
	{
		return c.name.StartsWith("et_", StringComparison.Ordinal) ? c.name.Substring(3) : c.name;
	}

	/// <summary>The containers that show a slot of the hero.</summary>
	IEnumerable<CraftyDDContainer> slots
	{
		get { return containers.Where(c => !(c is CraftyDDCharacter) && playerChar.inventory.ContainsKey(SlotOf(c))); }
	}

	static bool isContainerSlot(CraftyDDContainer c)
	{
		return c.name.StartsWith("container", StringComparison.Ordinal);
	}

	/// <summary>The containers that show an item: the hero's slots, and the container window's while it is visible.</summary>
	IEnumerable<CraftyDDContainer> shown
	{
		get { return slots.Concat(containers.Where(c => isContainerSlot(c) && ContainerItemWindow.inst.isVisible)); }
	}

	ItemSet.ItemEntry contentIn(CraftyDDContainer c)
	{
		return ContainerItemWindow.inst.content.entry.FirstOrDefault(e => e.originslot == c.name);
	}

	Item itemIn(CraftyDDContainer c)
	{
		if (!isContainerSlot(c))
			return playerChar.inventory[SlotOf(c)];
		var e = contentIn(c);
		return e == null ? null : e.item;
	}

	public CraftyDDContainer getContainer(string name)
	{
		return containers.FirstOrDefault(c => c.name == name);
	}

	/// <summary>
	/// The equipment container the item belongs in, an empty one first; null when it has none.
	/// </summary>
	public CraftyDDContainer findAutoequipContainer(Item itm, string containername)
	{
		var fitting = slots.Where(c => c.type == itm.slot && c.name.StartsWith("et_", StringComparison.Ordinal)).ToList();
		return fitting.FirstOrDefault(c => playerChar.inventory[SlotOf(c)] == null) ?? fitting.FirstOrDefault();
	}

	/// <summary>
	/// Applies a drop to the hero: a move between slots or into or out of the container window
	/// (refused moves go back), a stack joining a stack of the same item (what is left goes
	/// back), or a hand-over to another hero, which removes the item from this
	/// screen.
	/// </summary>
	public UpdateItemReturn UpdateItemPosition(CraftyDDContainer from, CraftyDDContainer to, CraftyDDItem item)
	{
		string fromSlot = SlotOf(from);
		try
		{
			if (isContainerSlot(from) || isContainerSlot(to))
				return moveContainerItem(from, to, item.itm);
			if (to is CraftyDDCharacter)
			{
				PlayerCharacter other = (to as CraftyDDCharacter).character;
				if (other == null || other == playerChar)
					return UpdateItemReturn.moveback;
				other.addToInventory(item.itm);
				playerChar.inventory[fromSlot] = null;
				playerChar.inventoryChanged();
				return UpdateItemReturn.delete;
			}
			string toSlot = SlotOf(to);
			if (fromSlot == toSlot)
				return UpdateItemReturn.noaction;
			if (MCP.cp.inBattle)
			{
				string msg = MCP.cp.bs.checkInventoryMove(playerChar, fromSlot.StartsWith("inventory", StringComparison.Ordinal) ? "inventory" : fromSlot, toSlot.StartsWith("inventory", StringComparison.Ordinal) ? "inventory" : toSlot);
				if (msg != string.Empty)
					throw new RPGException(msg);
			}
			if (playerChar.checkStack(toSlot, fromSlot))
				return playerChar.stackItems(toSlot, fromSlot) == 0 ? UpdateItemReturn.delete : UpdateItemReturn.moveback;
			playerChar.moveInventoryItem(fromSlot, toSlot);
			return UpdateItemReturn.movenormal;
		}
		catch (RPGException e)
		{
			Messagebox.show(CraftyLocalization.Loca(e.Message, playerChar.shortname), false);
		}
		catch (NotImplementedException e)
		{
			Messagebox.show(e.Message, false);
		}
		return UpdateItemReturn.moveback;
	}

	/// <summary>
	/// A move into, within or out of the container window: into a free slot of it, or out into
	/// the inventory of the hero (or of the hero whose portrait it is dropped on), where the
	/// hero's rules decide (a refusal throws).
	/// </summary>
	UpdateItemReturn moveContainerItem(CraftyDDContainer from, CraftyDDContainer to, Item itm)
	{
		if (isContainerSlot(to))
		{
			if (itemIn(to) != null)
				return UpdateItemReturn.moveback;
			if (isContainerSlot(from))
			{
				contentIn(from).originslot = to.name;
				return UpdateItemReturn.movenormal;
			}
			playerChar.inventory[SlotOf(from)] = null;
			playerChar.inventoryChanged();
			ContainerItemWindow.inst.content.entry.Add(new ItemSet.ItemEntry { item = itm, originslot = to.name });
			return UpdateItemReturn.movenormal;
		}
		var portrait = to as CraftyDDCharacter;
		(portrait != null ? portrait.character : playerChar).addToInventory(itm);
		ContainerItemWindow.inst.content.entry.Remove(contentIn(from));
		return UpdateItemReturn.delete;
	}

	/// <summary>
	/// Removes the item in the slot (a container name) from the hero.
	/// </summary>
	public void DeleteItem(string slot)
	{
		if (slot.StartsWith("et_", StringComparison.Ordinal))
			slot = slot.Substring(3);
		playerChar.inventory[slot] = null;
		playerChar.inventoryChanged();
	}

	/// <summary>
	/// Shows the hero's items and those of the visible container window: each item view goes to
	/// the container of the slot its item is in, views of items no longer shown go, and an item
	/// without a view gets one, with its image and count as children. The engine would wait for
	/// the delay; the views are placed at once.
	/// </summary>
	public void UpdateAll(float delay = 0f)
	{
		foreach (var view in views.ToList())
		{
			var container = shown.FirstOrDefault(c => itemIn(c) == view.itm);
			if (view.itm == null || container == null || !view.gameObject)
			{
				views.Remove(view);
				if (view.gameObject)
					Destroy(view.gameObject);
				continue;
			}
			show(view, container);
		}
		foreach (var container in shown)
		{
			Item itm = itemIn(container);
			if (itm != null && !views.Any(v => v.itm == itm))
			{
				var go = new GameObject("item");
				go.AddComponent<Collider>();
				var view = go.AddComponent<CraftyDDItem>();
				view.texImage = new GameObject("image").AddComponent<UITexture>();
				view.texImage.transform.parent = go.transform;
				view.lblCount = new GameObject("count").AddComponent<UILabel>();
				view.lblCount.transform.parent = go.transform;
				view.ddReceiverparent = ddReceiver;
				view.cs = this;
				view.itm = itm;
				views.Add(view);
				show(view, container);
			}
		}
	}

	void show(CraftyDDItem view, CraftyDDContainer container)
	{
		view.transform.parent = container.transform;
		view.ie = new ItemSet.ItemEntry { item = view.itm, originslot = SlotOf(container), originpc = playerChar.id };
		view.updateItem();
	}
}
