/*
 * Runs a single popup panel that shows an inventory item's name, description, stats and flags, and
 * offers buttons to act on it. The static Show overloads go through mInst, which Start sets, so
 * Start must run before any Show call. Each ShowItem stores the item and the slot widget it came
 * from, then FillItemInfo fills the labels, assigns the buttons and sizes and places the window.
 * ExecAction, called by a button, finds that button by name, runs consume, equip, use or delete,
 * then hides the panel. Use actions may open an item picker first, and every operateItem result or
 * RPGException becomes a message box and optional script text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PRIVIVAN.Model;

public class ItemInfo : MonoBehaviour
{
	public UIPanel window;
	public UITexture bg;
	public ActionButton[] LabelButton;
	public ActionButton btEquip, btDelete;

	public Transform buttonLine;
	
	public UILabel itemname;
	public UILabel itemdesc;
	public UILabel stats1, stats2, stats3;
	public UILabel itemstate;
	public UITexture itemimage;

	private Item itm;
	/// <summary>
	/// Slot widget the item was opened from; null when shown from a plain Item, which hides the
	/// button row and centres the window instead.
	/// </summary>
	private CraftyDDItem caller;
	public static ItemInfo mInst;
	/// <summary>
	/// Starting local Y of the description label and background, read once in Start and used as the
	/// base for every later layout.
	/// </summary>
	private float descy, bgy;
	private string[] useactions;
	/// <summary>
	/// Label buttons followed by equip and delete; ExecAction searches this by GameObject name.
	/// </summary>
	private ActionButton[] allbt;
	
	public bool visible {get; private set;}
	void Start() {
		mInst = this;
		visible = false;
		descy = itemdesc.transform.localPosition.y;
		bgy = bg.transform.localPosition.y;
		List<ActionButton> l = new List<ActionButton>();
		l.AddRange(LabelButton);
		l.Add(btEquip);
		l.Add(btDelete);
		allbt = l.ToArray();
	}
	
	/// <summary>
	/// Moves the window to the item's world position but keeps the window's own z. If the
	/// background's right edge, as screen x plus its local x and width, passes Screen.width - 10,
	/// the window shifts left by the overshoot: bgr 1300 on a 1280 screen moves it 30 units.
	/// </summary>
	private void ShowItem(CraftyDDItem itemToShow) {
		useactions = GlobalSettings.charset.useactions;
		caller = itemToShow;
		visible = true;
		var p = itemToShow.transform.position;
		p.z = window.cachedTransform.position.z;
		window.gameObject.transform.position = p;
		p = UICamera.currentCamera.WorldToScreenPoint(p);
		var bgr = p.x + bg.cachedTransform.localPosition.x + bg.cachedTransform.localScale.x;
		if (bgr > Screen.width-10) {
			p = window.cachedTransform.localPosition;
			p.x -= (bgr-Screen.width+10f);
			window.cachedTransform.localPosition = p;
		}

		itm = itemToShow.itm;
		FillItemInfo();
	}
	
	private void FillItemInfo() {
		var l = CraftyLocalization.instance;
		itemimage.mainTexture = itm.image;
		// A stack of more than one shows the plural name.
		if (itm.count > 1) {
			itemname.text = string.Format("{1}", itm.count, itm.plname);
		} else {
			itemname.text = itm.name;
		}
		itemdesc.text = itm.desc;
		var s = itm.baseitem.hasStringData("usestype");
		var lt = itm.baseitem.hasStringData("leveltype");
		var leveldesc = string.Empty;
		// Level text falls back in three steps: an exact key for this level, then a caption key
		// formatted with the level, then the bare level number.
		if (lt != string.Empty) {
			if (l.KeyExists("itemleveldata_" + lt + "_" + itm.level)) {
				leveldesc = l.Get("itemleveldata_" + lt + "_" + itm.level);
			} else if (l.KeyExists("itemleveldata_" + lt + "_caption")) {
				leveldesc = l.Get("itemleveldata_" + lt + "_caption", itm.level);
			} else {
				leveldesc = itm.level.ToString();
			}
		}
		// Uses text goes on its own line below any level text and falls back to the count plus
		// "x", so 5 uses shows "5x".
		if (s != string.Empty) {
			if (leveldesc != string.Empty) leveldesc += "\n";
			if (l.KeyExists("itemusesdata_" + s + "_" + itm.uses)) {
				leveldesc += l.Get("itemusesdata_" + s + "_" + itm.uses);
			} else if (l.KeyExists("itemusesdata_" + s + "_caption")) {
				leveldesc += l.Get("itemusesdata_" + s + "_caption", 
								   itm.uses, l.Get("itemusesdata_varusestype_" + itm.varusestype));
			} else {
				leveldesc += itm.uses + "x";
			}
		}
		var sstats = itm.GetSpecialInfo(2, CharacterScreen.mInst.playerChar);
		var sstats3 = itm.GetSpecialInfo(3, CharacterScreen.mInst.playerChar);
		// Special info 2 always goes first. Special info 3 is shown only when there is no level or
		// uses text.
		if (sstats != string.Empty) {
			if (leveldesc == string.Empty) {
				leveldesc = sstats + "\n" + sstats3;
			} else {
				leveldesc = sstats + "\n" + leveldesc;
			}
		}
		stats1.text = itm.GetSpecialInfo(1, CharacterScreen.mInst.playerChar);
		stats2.text = leveldesc;
				
		leveldesc = string.Format("{0} {1} {2}\0", l.Get("text_weightcap"), 
									itm.weight,
									l.Get("text_weight"));
				
		// Breakable items add two lines for their break caption and quality.
		if (itm.baseitem is IItemBreakable) {
			leveldesc += "\n" + itm.bfcaption + "\n" + itm.quality;
		}
		stats3.text = leveldesc;

		var plist = new List<string>();
		if (itm.isMagical) plist.Add(l.Get("itemprop_magical"));
		if (itm.isPersonal) plist.Add(l.Get("itemprop_personal"));
		if (itm.isQuest) plist.Add(l.Get("itemprop_quest"));
		if (itm.isBroken) plist.Add(l.Get("itemprop_broken"));
		itemstate.text = plist.JoinToString(", ");
		
		// Clears every label action so buttons from the previous item do not carry over; buttons
		// still set to none are hidden further down.
		for(var j = 0; j < LabelButton.Length; j++) {
			LabelButton[j].act = ItemAction.none;
		}

		if (caller != null) {
			buttonLine.gameObject.SetActive(true);
			var i = 0;
			// Walks useactions in order and skips effects whose level prerequisite is above the
			// item's level. At most three buttons are filled, and fewer if LabelButton is shorter.
			foreach(var uact in useactions) {
				if (itm.baseitem.hasAction(uact)) {
					var effect = itm.baseitem.getSpecificEffect(uact,string.Empty,string.Empty);
					if (!string.IsNullOrEmpty(effect.prereq) && effect.prereq == "level" && itm.level < effect.prereqval) continue;
					if (i < 3) {
						LabelButton[i].bt.targetLabel.text = l.Get("inv_item" + uact);
						LabelButton[i].act = ItemAction.use;
						LabelButton[i].ie = effect;
						++i;
						if (i >= LabelButton.Length) break;
					}
				}
			}
			// A free slot after the use actions gets one consume button. Eat wins over drink, and
			// drink is left out only for water-type items with no uses left.
			if (i < LabelButton.Length) {
				if (itm.baseitem.hasAction("eat")) {
					LabelButton[i].bt.targetLabel.text = l.Get("inv_itemconsumeeat");
					LabelButton[i].act = ItemAction.consume;
					++i;
				} else if (itm.baseitem.hasAction("drink")) {
					if (itm.baseitem.hasStringData("usestype") != "water" || itm.uses > 0) {
						LabelButton[i].bt.targetLabel.text = l.Get("inv_itemconsumedrink");
						LabelButton[i].act = ItemAction.consume;
						++i;
					}
				}
			}
			if (itm.slot != Item.EquipType.noequip) {
				btEquip.bt.isEnabled = true;
				btEquip.act = ItemAction.equip;
			} else {
				btEquip.bt.isEnabled = false;
				btEquip.act = ItemAction.none;
			}

			// Personal and quest items cannot be deleted.
			if (itm.isPersonal || itm.isQuest) {
				btDelete.bt.isEnabled = false;
				btDelete.act = ItemAction.none;
			} else {
				btDelete.bt.isEnabled = true;
				btDelete.act = ItemAction.delete;
			}

			for(var j = 0; j < LabelButton.Length; j++) {
				LabelButton[j].bt.gameObject.SetActive(LabelButton[j].act != ItemAction.none);
			}
			
			// The button line sits 31 units below the description's bottom, and the background
			// height, set through localScale.y, grows by the description height plus 62. Example:
			// bgy - descy = 50 and a 100-pixel description give a height of 212.
			var itemdescsize = MeasureTools.LabelPixelSize(itemdesc);
			setYPos(buttonLine, descy - (itemdescsize.y) - 10f - 21f);
			setYSize(bg, bgy-descy + itemdescsize.y + 20f + 42f);
		} else {
			buttonLine.gameObject.SetActive(false);
			var itemdescsize = MeasureTools.LabelPixelSize(itemdesc);
			// With no button row the background only adds 20. For a 0..1280 by 0..720 camera rect
			// and posh 200, the anchor is x = (1280 - 549) / 2 + 40 = 405.5 and y = (720 + 200) /
			// 2 - 46 = 414.
			var posh = bgy-descy + itemdescsize.y + 20f;
			setYSize(bg, posh);
			var wcam = NGUITools.FindInParents<Camera>(window.gameObject);
			var rect = wcam.pixelRect;
			var _x = (rect.xMin + rect.xMax - 549f) * 0.5f + 40f;
			var _y = (rect.yMin + rect.yMax + posh) * 0.5f - 46f;
			var vect = new Vector3(_x,_y,0f);
			var vworld = wcam.ScreenToWorldPoint(vect); //worldpos of screenpos
			// Setting the world position changes z, so the earlier local z is put back afterwards.
			var z = window.transform.localPosition.z;
			Debug.Log ("v: " + vect + "  vworld: " + vworld + " mrect " + rect, wcam);
			window.transform.position = vworld;
			vect = window.transform.localPosition;
			vect.z = z;
			window.transform.localPosition = vect;
		}

		window.gameObject.SetActive(true);
	}
	
	private void ShowItem(Item itemToShow) {
		useactions = GlobalSettings.charset.useactions;
		caller = null;
		visible = true;

		itm = itemToShow;
		FillItemInfo();
	}

	private void setYPos(Transform bt, float y) {
		var p = bt.localPosition;
		p.y = y;
		bt.localPosition = p;
	}

	private void setYSize(UIWidget w, float y) {
		var p = w.cachedTransform.localScale;
		p.y = y;
		w.cachedTransform.localScale = p;
	}

	/// <summary>
	/// Returns true outside battle. In battle, a non-empty message from checkInventoryUse is shown
	/// with the character's name, the panel is hidden and the action is blocked.
	/// </summary>
	private bool battleCheckBefore() {
		var bs = MCP.cp.bs;
		if (MCP.cp.inBattle) {
			// In kämpfen nur gewisse Sachen möglich
			string msg = bs.checkInventoryUse(CharacterScreen.mInst.playerChar);
			if (msg != string.Empty) {
				Messagebox.show(CraftyLocalization.Loca(msg, CharacterScreen.mInst.playerChar.shortname), false);
				hide();
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Ends the battle's visual move once an action taken during battle has finished.
	/// </summary>
	private void battleCheckAfter() {
		if (MCP.cp.inBattle) {
			MCP.mInst.battle.VisualMoveDone(false);
		}
	}

	/// <summary>
	/// Does nothing unless the panel was opened from a slot, and shows a message if the character
	/// cannot act. It finds the clicked button by name, so names in allbt must be unique. The panel
	/// is hidden on every path.
	/// </summary>
	public void ExecAction(GameObject sender)
	{
		if (caller != null) {
			if (CharacterScreen.mInst.playerChar.canAct) {
				var chosenaction = ItemAction.none;
				ActionButton ab = null;
				foreach(var candidate in allbt) {
					if (sender.name == candidate.bt.gameObject.name) {
						ab = candidate;
						chosenaction = ab.act;
						break;
					}
				}
				if (ab != null) {
					// Consume gets the parent slot name without its "et_" prefix, while delete
					// passes the full parent name.
					var slotname = caller.transform.parent.name;
					if (slotname.Substring(0,3) == "et_") {
						slotname = slotname.Substring(3);
					}

					// Only consume runs the battle check here; a use action runs its own check
					// inside handleUseItem.
					if (chosenaction == ItemAction.consume && battleCheckBefore()) {
						CharacterScreen.mInst.playerChar.consumeItem(slotname, false);
						CharacterScreen.mInst.UpdateAll();
						battleCheckAfter();
					}
					if (chosenaction == ItemAction.equip) { 
						caller.autoequipItem();
					}
					if (chosenaction == ItemAction.use) {
						handleUseItem(ab.ie);
					}
					if (chosenaction == ItemAction.delete) {
						CharacterScreen.mInst.DeleteItem(caller.transform.parent.name);
						CharacterScreen.mInst.UpdateAll();
					}
				} else {
					Debug.LogWarning("ItemInfo.ExecAction: Did NOT find an Itemaction for caller " + sender.name, sender);
				}
			} else {
				Messagebox.show(CraftyLocalization.Loca("text_incapacitated", CharacterScreen.mInst.playerChar.shortname), false);
			}
		}
		hide();
	}

	/// <summary>
	/// none is the value that hides a label button and disables equip or delete.
	/// </summary>
	public enum ItemAction {
		consume = 0,
		use,
		equip,
		delete,
		none
	}

	/// <summary>
	/// Serializable so the buttons can be assigned in the inspector; ie carries the effect a use
	/// button will apply.
	/// </summary>
	[System.Serializable]
	public class ActionButton
	{
		public UICraftyImageButton bt;
		public ItemAction act;
		public ItemEffect ie;
	}

	/// <summary>
	/// A "multiplestuff" exception is flattened into the inner exceptions held in its data.
	/// "nomoreuses" adds a localised message keyed by the item's uses type, "executescript" appends
	/// script text, and any other exception appends its own message to the response.
	/// </summary>
	private void HandleOperateItemException(RPGException excomm, ref string script, ref string response, int which = 0) {
		var lex = new List<RPGException>();
		if (excomm.Message == "multiplestuff") {
			foreach (var ex in excomm.data) {
				lex.Add(ex as RPGException);
			}
		} else {
			lex.Add(excomm);
		}
		foreach (var ex in lex) {
			if (ex.Message == "nomoreuses") {
				var effect = (ItemEffect)ex.data[0];
				var usetype = effect.ofitem.baseitem.hasStringData("usestype");
				response += CraftyLocalization.Loca("itemuses_nomoreuses_" + usetype);
			} else if (ex.Message == "executescript") {
				script += (string)ex.data[0];
			} else {
				response += ex.Message;
			}
		}
	}

	/// <summary>
	/// After a target item is picked, the chosen entry is operated with eff.which, then the
	/// caller's own item with eff.on. Each call catches its own exceptions, so the second still
	/// runs when the first throws.
	/// </summary>
	private void ChooseItemResponse(bool ok, ItemSet.ItemEntry which, int who, ItemEffect eff) {
		if (ok && battleCheckBefore()) {
			var pc = CharacterScreen.mInst.playerChar;
			var response = string.Empty;
			var script = string.Empty;
			try {
				response = pc.operateItem(which, eff.which, eff);
			} catch(RPGException excomm) {
				HandleOperateItemException(excomm, ref script, ref response);
			}
			try {
				response += pc.operateItem(caller.ie, eff.on);
			} catch(RPGException excomm) {
				HandleOperateItemException(excomm, ref script, ref response);
			}
			if (!string.IsNullOrEmpty(response)) {
				Messagebox.show(response, false);
			}
			if (!string.IsNullOrEmpty(script)) {
				// Counts party members before the one whose id matches originpc; with no match the
				// count equals the party size.
				int charwhich = 0;
				foreach(var b in MCP.cp.ap.character) {
					if (b.id != which.originpc) charwhich ++; else break;
				}
				// The script is prefixed with variables for the origin slot and character index
				// before it runs in the current location's engine.
				script = "var itemslot = \"" + which.originslot + "\";\nvar curchar = " + charwhich + ";\n" + script;
				Debug.LogWarning("Executing Item script:\n" + script);
				MCP.mInst.currentLocation.engine.Execute(script);
			}
			CharacterScreen.mInst.UpdateAll();
			battleCheckAfter();
		}
	}

	/// <summary>
	/// Hides the panel first and refuses poison effects for classes that cannot use poison. A
	/// "chooseitem" effect opens the picker and finishes later in the ChooseItemResponse callback,
	/// while any other effect runs at once after the battle check.
	/// </summary>
	private void handleUseItem(ItemEffect eff) {
	    hide();
		var pc = CharacterScreen.mInst.playerChar;
		if (eff.on == "poison") {
			if (!pc.klasse.canUsePoison) {
				Messagebox.show(CraftyLocalization.Loca("inv_cannotusepoison", pc.shortname), false);
				return;
			}
		}
		if (eff.type == "chooseitem") {
			ChooseItem.ShowOneChar(new [] {CraftyLocalization.Loca("inv_useitem", itm.name),
							"inv_chooseitem_" + eff.which}, pc, (ok, which, who) => {
				ChooseItemResponse(ok, which, who, eff);
			}, eff.which);
		} else if (battleCheckBefore()) {
			var response = string.Empty;
			var script = string.Empty;
			try {
				response = pc.operateItem(caller.ie, eff.on);
			} catch(RPGException excomm) {
				HandleOperateItemException(excomm, ref script, ref response);
			}
			if (!string.IsNullOrEmpty(response)) {
				Messagebox.show(response, false);
			}
			if (!string.IsNullOrEmpty(script)) {
				int which = 0;
				foreach(var b in MCP.cp.ap.character) {
					if (b.id != caller.ie.originpc) which ++; else break;
				}
				script = "var itemslot = \"" + caller.ie.originslot + "\";\nvar curchar = " + which + ";\n" + script;
				Debug.LogWarning("Executing Item script:\n" + script);
				MCP.mInst.currentLocation.engine.Execute(script);
			}
			CharacterScreen.mInst.UpdateAll();
			battleCheckAfter();
		}
	}
	
	private void hide() {
		visible = false;
		window.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Both overloads go through mInst, so they need Start to have run on the scene's instance.
	/// </summary>
	public static void Show(CraftyDDItem itemToShow) {
		mInst.ShowItem(itemToShow);
	}

	public static void Show(Item itemToShow) {
		mInst.ShowItem(itemToShow);
	}
}
