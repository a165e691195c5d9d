/*
 * Builds the character screen, the item info window and the distribute box from bare GameObjects
 * and drives them as a player would: showing items, pressing their action buttons, dragging item
 * views between containers and moving a slider. Each character screen container is named after an
 * inventory slot, with et_ in front of equipment slots, so getContainer and View can find a slot's
 * container and the item view inside it. The asserts check both the inventory dictionary and which
 * container holds a view. The tests put a fresh viking hero in the new game's first place and keep
 * that place's id, so the game's own lookups find the hero on screen.
 */
using System.Collections.Generic;
using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

/// <summary>
/// The three item screens, with their windows built as the engine's scene builds them: the
/// widgets wired to the scripts' fields.
/// </summary>
public class ScreenTests
{
	/// <summary>
	/// Backpack slots keep their name and take the inventory type; every other slot gets the et_
	/// prefix and its type from the charset puppet. et_all takes autoequip drops, and char_other
	/// hands items to the other character. The two container window slots hang under the window,
	/// whose maxSlots of 2 shows up in its limits label.
	/// </summary>
	static CharacterScreen BuildCharacterScreen(PlayerCharacter pc, PlayerCharacter other)
	{
		var root = new GameObject("characterscreen");
		var cs = root.AddComponent<CharacterScreen>();
		cs.playerChar = pc;
		cs.ddReceiver = root;
		var list = new List<CraftyDDContainer>();
		foreach (var slot in pc.inventory.Keys)
		{
			bool pack = slot.StartsWith("inventory");
			var c = Container<CraftyDDContainer>(pack ? slot : "et_" + slot, root);
			c.type = pack ? Item.EquipType.inventory : GlobalSettings.charset.puppet[slot];
			list.Add(c);
		}
		var all = Container<CraftyDDContainer>("et_all", root);
		all.type = Item.EquipType.autoequip;
		list.Add(all);
		var portrait = Container<CraftyDDCharacter>("char_other", root);
		portrait.character = other;
		list.Add(portrait);
		var window = new GameObject("containerwindow").AddComponent<ContainerItemWindow>();
		window.limits = new GameObject("limits").AddComponent<UILabel>();
		window.maxSlots = 2;
		list.Add(Container<CraftyDDContainer>("container01", window.gameObject));
		list.Add(Container<CraftyDDContainer>("container02", window.gameObject));
		cs.containers = list.ToArray();
		DragDropRoot.root = new GameObject("ddroot").transform;
		cs.UpdateAll();
		return cs;
	}

	static T Container<T>(string name, GameObject parent) where T : CraftyDDContainer
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		// The collider is what Drag puts into UICamera.lastHit, so it is what makes the container
		// a drop target.
		go.AddComponent<Collider>();
		return go.AddComponent<T>();
	}

	static CraftyDDItem View(CharacterScreen cs, string container)
	{
		var t = cs.getContainer(container).transform;
		// The item view is the container's first child; a container with no child is an empty slot
		// and gives null.
		return t.childCount == 0 ? null : t.GetChild(0).GetComponent<CraftyDDItem>();
	}

	static void Drag(CraftyDDItem item, Component target)
	{
		// Presses, drags twice and releases, with lastHit pointing at the target's collider so the
		// release lands on the target.
		UICamera.currentTouchID = -1;
		item.SendMessage("OnPress", true);
		item.SendMessage("OnDrag", new Vector2(5, 5));
		item.SendMessage("OnDrag", new Vector2(5, 5));
		UICamera.lastHit = new RaycastHit { collider = target.GetComponent<Collider>() };
		item.SendMessage("OnPress", false);
	}

	static ItemInfo BuildItemInfo()
	{
		var camera = new GameObject("uicamera").AddComponent<Camera>();
		camera.pixelRect = new Rect(0, 0, 1280, 720);
		UICamera.currentCamera = camera;
		var info = new GameObject("iteminfo").AddComponent<ItemInfo>();
		info.window = Widget<UIPanel>("window", camera.gameObject);
		info.bg = Widget<UITexture>("bg", info.window.gameObject);
		// Three action-button places: the sword uses none of them, while the ration and the scroll
		// fill the first.
		info.LabelButton = Enumerable.Range(1, 3).Select(i => Button("bt" + i, info.window.gameObject)).ToArray();
		info.btEquip = Button("btequip", info.window.gameObject);
		info.btDelete = Button("btdelete", info.window.gameObject);
		info.buttonLine = new GameObject("buttonline").transform;
		info.itemname = Widget<UILabel>("name", info.window.gameObject);
		info.itemdesc = Widget<UILabel>("desc", info.window.gameObject);
		info.stats1 = Widget<UILabel>("stats1", info.window.gameObject);
		info.stats2 = Widget<UILabel>("stats2", info.window.gameObject);
		info.stats3 = Widget<UILabel>("stats3", info.window.gameObject);
		info.itemstate = Widget<UILabel>("state", info.window.gameObject);
		info.itemimage = Widget<UITexture>("image", info.window.gameObject);
		Engine.Frame(0.01f);
		return info;
	}

	static T Widget<T>(string name, GameObject parent) where T : Component
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	static ItemInfo.ActionButton Button(string name, GameObject parent)
	{
		var bt = Widget<UICraftyImageButton>(name, parent);
		bt.targetLabel = Widget<UILabel>(name + "label", bt.gameObject);
		return new ItemInfo.ActionButton { bt = bt };
	}

	[Fact]
	public void ItemInfoShowsAndExecutesActions()
	{
		var cp = Game.NewGame();
		var pc = Heroes.New("viking");
		// The hero takes over the first member's id so lookups by id still find the first place.
		pc.id = cp.ap.character[0].id;
		cp.ap.character[0] = pc;
		pc.addToInventory(new Item(2));
		pc.addToInventory(new Item(11));
		pc.addToInventory(new Item(15));
		var cs = BuildCharacterScreen(pc, cp.ap.character[1]);
		var info = BuildItemInfo();

		ItemInfo.Show(View(cs, "et_weapon"));
		Assert.Equal("Schwert", info.itemname.text);
		// The sword shows its base 5-10 here, with no strength bonus added.
		Assert.Equal("Schaden 5-10, AT 0, PA 0", info.stats1.text);
		Assert.Contains("gute Qualität", info.stats3.text);
		Assert.True(info.btEquip.bt.isEnabled && info.btDelete.bt.isEnabled);
		Assert.False(info.LabelButton[0].bt.gameObject.activeSelf);

		// findInventoryItemWithId returns the slot name, which is also the name of that slot's
		// container.
		ItemInfo.Show(View(cs, pc.findInventoryItemWithId(6)));
		Assert.Equal("Proviantpakete", info.itemname.text);
		Assert.Equal("Essen", info.LabelButton[0].bt.targetLabel.text);
		Assert.False(info.btEquip.bt.isEnabled);

		string letter = pc.findInventoryItemWithId(11);
		ItemInfo.Show(View(cs, letter));
		Assert.False(info.btDelete.bt.isEnabled);
		Assert.Equal("persönlich, Questgegenstand", info.itemstate.text);

		string scroll = pc.findInventoryItemWithId(15);
		ItemInfo.Show(View(cs, scroll));
		Assert.Equal("Benutzen", info.LabelButton[0].bt.targetLabel.text);
		// Using the scroll closes the window and sets the script globals scrollread to 1 and
		// curchar to 0, the reader's place in the party. It also moves q_letter to step 1.
		info.ExecAction(info.LabelButton[0].bt.gameObject);
		Assert.False(info.window.gameObject.activeSelf);
		Assert.Equal(1, MCP.mInst.currentLocation.engine.GetGlobalValue<int>("scrollread"));
		Assert.Equal(0, MCP.mInst.currentLocation.engine.GetGlobalValue<int>("curchar"));
		Assert.Equal(1, cp.getQuestState("q_letter").step);

		string axe = pc.findInventoryItemWithId(2);
		ItemInfo.Show(View(cs, axe));
		// Equipping the axe swaps it with the sword, which takes the axe's old slot, and the
		// et_weapon view then shows the axe.
		info.ExecAction(info.btEquip.bt.gameObject);
		Assert.Equal(2, pc.inventory["weapon"].itemid);
		Assert.Equal(1, pc.inventory[axe].itemid);
		Assert.Equal(2, View(cs, "et_weapon").itm.itemid);

		ItemInfo.Show(View(cs, axe));
		info.ExecAction(info.btDelete.bt.gameObject);
		Assert.Null(pc.inventory[axe]);
		Assert.Null(View(cs, axe));

		// Once the slot is emptied by hand, calling addDurableEffect on the hero leaves no view in
		// that slot's container.
		pc.inventory[letter] = null;
		pc.addDurableEffect("segen");
		Assert.Null(View(cs, letter));
	}

	[Fact]
	public void ItemUseInBattleCostsBPAndWaitsForTheTurn()
	{
		var cp = Game.NewGame();
		var pc = Heroes.New("viking");
		pc.id = cp.ap.character[0].id;
		cp.ap.character[0] = pc;
		var cs = BuildCharacterScreen(pc, cp.ap.character[1]);
		var info = BuildItemInfo();
		var battle = MCP.mInst.battle;
		var bs = battle.StartBattle(GlobalFight.repo["land_wolves"]);
		string ration = pc.findInventoryItemWithId(6);
		pc.attribs["hunger"].val = 60;
		// Initiative moves on until another fighter has the turn; using the ration then changes
		// nothing and shows the out-of-turn message.
		while (bs.curChar.chara == pc)
			bs.advanceIni();
		ItemInfo.Show(View(cs, ration));
		info.ExecAction(info.LabelButton[0].bt.gameObject);
		Assert.Equal(60, pc.attr("hunger"));
		Assert.Equal(pc.shortname + " kann nur im eigenen Zug Gegenstände benutzen.", Messagebox.text);
		while (bs.curChar.chara != pc)
			bs.advanceIni();
		int bp = bs.curChar.currBP;
		ItemInfo.Show(View(cs, ration));
		info.ExecAction(info.LabelButton[0].bt.gameObject);
		// In the hero's own turn the ration lowers hunger from 60 to 20 and costs 2 BP.
		Assert.Equal(20, pc.attr("hunger"));
		Assert.Equal(bp - 2, bs.chars.First(c => c.chara == pc).currBP);
		battle.EndBattle();
	}

	[Fact]
	public void DragAndDropMovesItems()
	{
		var cp = Game.NewGame();
		var pc = Heroes.New("viking");
		var other = cp.ap.character[1];
		pc.id = cp.ap.character[0].id;
		cp.ap.character[0] = pc;
		pc.addToInventory(new Item(2));
		var cs = BuildCharacterScreen(pc, other);
		string axe = pc.findInventoryItemWithId(2);
		var axeView = View(cs, axe);

		// Dropping the axe on the weapon slot swaps the two weapons: the axe goes to weapon, the
		// sword goes to the axe's slot with a new view, and the dragged view moves under
		// et_weapon.
		Drag(axeView, cs.getContainer("et_weapon"));
		Assert.Equal(2, pc.inventory["weapon"].itemid);
		Assert.Same(cs.getContainer("et_weapon").transform, axeView.transform.parent);
		Assert.Equal(1, pc.inventory[axe].itemid);
		Assert.Equal(1, View(cs, axe).itm.itemid);

		// The weapon does not fit the chest slot, so the drop is refused and the view stays under
		// et_weapon.
		Drag(axeView, cs.getContainer("et_chest"));
		Assert.Equal(2, pc.inventory["weapon"].itemid);
		Assert.Same(cs.getContainer("et_weapon").transform, axeView.transform.parent);

		string free = pc.findFreeInventorySlot();
		// Dropping on a free backpack slot takes the weapon off.
		Drag(axeView, cs.getContainer(free));
		Assert.Equal(2, pc.inventory[free].itemid);
		Assert.Null(pc.inventory["weapon"]);

		// Dropping on et_all equips by item type. Dropping the sword's view onto the axe's view
		// then swaps the two items, with the view itself as the target.
		Drag(axeView, cs.getContainer("et_all"));
		Assert.Equal(2, pc.inventory["weapon"].itemid);
		Drag(View(cs, axe), axeView);
		Assert.Equal(1, pc.inventory["weapon"].itemid);
		Assert.Same(cs.getContainer(axe).transform, axeView.transform.parent);
		Drag(axeView, cs.getContainer("et_weapon"));
		Assert.Equal(2, pc.inventory["weapon"].itemid);

		string sword = pc.findInventoryItemWithId(1);
		// autoequipItem puts the item into its slot and moves the item already there into the
		// backpack.
		View(cs, sword).autoequipItem();
		Assert.Equal(1, pc.inventory["weapon"].itemid);
		axeView.autoequipItem();
		Assert.Equal(2, pc.inventory["weapon"].itemid);
		Assert.Same(cs.getContainer("et_weapon").transform, axeView.transform.parent);

		var ration = View(cs, pc.findInventoryItemWithId(6));
		// Dropping on the portrait gives the whole stack to the other character, who then holds 3,
		// and destroys the view and its image; in Unity a destroyed object tests as false.
		Drag(ration, cs.getContainer("char_other"));
		Assert.Equal("", pc.findInventoryItemWithId(6));
		Assert.Equal(3, other.getItemCount(6));
		Assert.False(ration.gameObject);
		Assert.False(ration.texImage.gameObject);

		var window = ContainerItemWindow.inst;
		window.isVisible = true;
		// With the window shown, the dropped item goes into its content, and the label shows used
		// places out of maxSlots, 1/2.
		Drag(View(cs, pc.findInventoryItemWithId(7)), cs.getContainer("container01"));
		Assert.Equal("", pc.findInventoryItemWithId(7));
		Assert.Equal(7, window.content.entry.Single().item.itemid);
		Assert.Equal("1/2", window.limits.text);
		Drag(View(cs, "container01"), cs.getContainer(pc.findFreeInventorySlot()));
		Assert.NotEqual("", pc.findInventoryItemWithId(7));
		Assert.Empty(window.content.entry);
		Assert.Null(View(cs, "container01"));
		window.isVisible = false;

		pc.inventory["inventory15"] = new Item(6) { count = 2 };
		pc.inventory["inventory16"] = new Item(6) { count = 4 };
		cs.UpdateAll();
		var two = View(cs, "inventory15");
		// Items of the same kind stack. 2 on 4 makes 6 and empties the source. 8 on 4 fills the
		// target to 10 and leaves 2 behind, so 10 is the most a stack holds here.
		Drag(two, cs.getContainer("inventory16"));
		Assert.Equal(6, pc.inventory["inventory16"].count);
		Assert.Null(pc.inventory["inventory15"]);
		Assert.False(two.gameObject);
		pc.inventory["inventory15"] = new Item(6) { count = 8 };
		pc.inventory["inventory16"].count = 4;
		cs.UpdateAll();
		Drag(View(cs, "inventory15"), cs.getContainer("inventory16"));
		Assert.Equal(10, pc.inventory["inventory16"].count);
		Assert.Equal(2, pc.inventory["inventory15"].count);
		Assert.Same(cs.getContainer("inventory15").transform, View(cs, "inventory15").transform.parent);
	}

	[Fact]
	public void DistributeAndMoveDialog()
	{
		Game.Start();
		var go = new GameObject("distribute");
		var box = go.AddComponent<CraftyDistributeBox>();
		box.slider = Widget<CraftySlider>("slider", go);
		box.message = Widget<UILabel>("message", go);
		box.leftCap = Widget<UILabel>("leftcap", go);
		box.leftVal = Widget<UILabel>("leftval", go);
		box.rightCap = Widget<UILabel>("rightcap", go);
		box.rightVal = Widget<UILabel>("rightval", go);
		Engine.Frame(0.01f);
		// The box starts hidden; ShowDistribute shows it and Submit hides it again.
		go.SetActive(false);

		int got = -99;
		// Distributing 6 between 10 and 4 starts at an even split, 13 and 7, with the left caption
		// looked up from text_412. At 5 the right side gets 4+5=9 and the left the remaining 1,
		// giving 11. A value of 9 is clamped to 6.
		CraftyDistributeBox.ShowDistribute("hl_test", new CraftyDistributeBox.Info("text_412", 10), new CraftyDistributeBox.Info("text_413", 4), 6, v => got = v);
		Assert.True(go.activeSelf);
		Assert.Equal("Mut", box.leftCap.text);
		Assert.Equal("13", box.leftVal.text);
		Assert.Equal("7", box.rightVal.text);
		box.slider.ChangeValue(5);
		Assert.Equal("11", box.leftVal.text);
		Assert.Equal("9", box.rightVal.text);
		box.slider.ChangeValue(9);
		Assert.Equal(6, box.slider.val);
		box.slider.Submit();
		Assert.False(go.activeSelf);
		Assert.Equal(6, got);

		// Move shifts points between the two values: at -3 the left gains 3 to reach 13 and the
		// right loses 3 to reach 1. Closing the window also hands -3 to the callback.
		CraftyDistributeBox.ShowMove("hl_test", new CraftyDistributeBox.Info("a", 10), new CraftyDistributeBox.Info("b", 4), 4, v => got = v);
		Assert.Equal("10", box.leftVal.text);
		box.slider.ChangeValue(-3);
		Assert.Equal("13", box.leftVal.text);
		Assert.Equal("1", box.rightVal.text);
		box.closeWindow();
		Assert.Equal(-3, got);
	}
}
