/*
 * Makes an item icon draggable between equipment and inventory slots. On the first drag event the
 * icon is lifted under a drag root at a raised Z. On release, Drop finds the container under the
 * pointer: directly, through an item already sitting there, or through an autoequip lookup.
 * doDropItem then asks the character screen what to do and, from its answer, keeps the icon in the
 * new slot, returns it to the old parent or destroys it, and moveItem tweens it into place.
 * mParent, set by OnDrag and autoequipItem, is the slot the move starts from and is shared with
 * doDropItem.
 */
using System;

using UnityEngine;

using PRIVIVAN.Model;

public class CraftyDDItem : MonoBehaviour
{
	/// <summary>
	/// Receives the StartDrag, StopDrag and highlight broadcasts, most carrying the item's slot
	/// type so matching containers can react.
	/// </summary>
	public GameObject ddReceiverparent;
	public Transform ddRoot;
	public UITexture texImage;
	public UILabel lblCount;
	public UISprite magicovl;
	public UISprite brokenovl;
	public Item itm;
	public ItemSet.ItemEntry ie;
	public bool reparent = true;
	/// <summary>
	/// Z used while the icon is dragged or hovered so it draws in front of its neighbours; BaseZ is
	/// restored when it settles into a slot.
	/// </summary>
	public float DragDropZ = -5f;
	public float BaseZ = -3f;
	protected CharacterScreen _cs;
	protected Transform mTrans;
	protected bool mIsDragging;
	/// <summary>
	/// Slot the current move started from; a rejected drop returns the icon here, and its container
	/// is passed to UpdateItemPosition as the source.
	/// </summary>
	protected Transform mParent;
	protected int needUpdate;

	/// <summary>
	/// Write-only; while unset, tooltips get a null character, clicks open nothing and
	/// autoequipItem does nothing.
	/// </summary>
	public CharacterScreen cs
	{
		set
		{
			this._cs = value;
		}
	}

	/// <summary>
	/// Asks the nearest UITable above this icon to reposition, so a table layout closes the gap
	/// once the icon leaves or joins it.
	/// </summary>
	private void UpdateTable()
	{
		UITable table = NGUITools.FindInParents<UITable>(this.gameObject);

		if (table != null)
		{
			table.repositionNow = true;
		}
	}

	protected virtual void FixedUpdate()
	{
	}

	protected virtual void OnTooltip(bool show)
	{
		if (show)
		{
			string[] msg;
			if (this._cs != null)
				msg = this.itm.GetTooltip(this._cs.playerChar);
			else
				msg = this.itm.GetTooltip (null);
			// The first two tooltip strings are shown at the icon's world position.
			UICraftyTooltip.ShowText(msg[0], msg[1], this.transform.position);
		}
		else
		{
			UICraftyTooltip.ShowText(null, string.Empty);
		}
	}

	/// <summary>
	/// Moves the icon under newparent without a visible jump, then tweens it over 0.2 s to that
	/// container's itemOffset at BaseZ; newparent must carry a CraftyDDContainer.
	/// </summary>
	public void switchParent(Transform newparent)
	{
		Vector3 oldpos = this.mTrans.parent.transform.position;
		Vector3 newpos = newparent.position;

		mTrans.parent = newparent;
		// Places the icon at the old parent's position expressed in the new parent's local space,
		// so the tween starts from where it was.
		mTrans.localPosition = newparent.transform.worldToLocalMatrix * (oldpos - newpos);

		CraftyDDContainer cont = newparent.GetComponent<CraftyDDContainer>();

		Vector3 targetpos = mTrans.localPosition;
		targetpos.x = cont.itemOffset.x;
		targetpos.y = cont.itemOffset.y;
		targetpos.z = BaseZ;
		TweenPosition.Begin(this.gameObject, 0.2f, targetpos);

		// Inventory parents get scale 1 and parents whose name contains et_ get 1.33; any other
		// parent keeps the current scale.
		if (newparent.name.Contains("inventory")) {
			Vector3 localScale = mTrans.localScale;
			localScale.x = 1f;
			localScale.y = 1f;
			Debug.Log("Switching parent of " + mTrans.name + " to " + newparent.name +", scale 1");
			TweenScale.Begin(this.gameObject, 0.2f, localScale);
		} else if (newparent.name.Contains("et_")) {
			Vector3 localScale = mTrans.localScale;
			localScale.x = 1.33f;
			localScale.y = 1.33f;
			Debug.Log("Switching parent of " + mTrans.name + " to " + newparent.name +", scale 1.33");
			TweenScale.Begin(this.gameObject, 0.2f, localScale);
		}
	}

	protected virtual void Drop()
	{
		// OnPress disables this icon's collider while it is held, so on release the hit is
		// whatever lies under the icon.
		Collider collider = UICamera.lastHit.collider;

		CraftyDDContainer cont = collider != null ? collider.gameObject.GetComponent<CraftyDDContainer>() : null;
		string log = "DDItem dropped container: " + collider + " (" + (collider != null ? collider.name : "null") + "), container " + cont +"\n";

		// Dropping onto another item uses that item's parent container, so the drop targets the
		// occupied slot.
		if (cont == null && collider != null) {
			CraftyDDItem item = collider.gameObject.GetComponent<CraftyDDItem>();
			log += "container is null, itemdrop item: " + item +"\n";
			if (item != null) {
				cont = item.transform.parent.GetComponent<CraftyDDContainer>();
				log += "itemdrop container: " + cont.name + " (" + item.name + ")\n";
			}
		}
		// An autoequip target is replaced by the container the screen picks for this item, with
		// the target's name as a hint; a null pick makes the drop revert.
		if (cont != null && cont.type == Item.EquipType.autoequip)  {
			cont = this._cs.findAutoequipContainer(itm, cont.name);
			if (cont != null) {
				log += "Autoequip container " + cont.name + "\n";
			} else {
				log += "No Autoequip container found\n";
			}
		}
		Debug.Log (log);
		doDropItem(cont);
	}

	protected void doDropItem(CraftyDDContainer container)
	{
		// Starts as movenormal so the rejection branch below, which never asks the screen, still
		// runs moveItem after restoring the old parent.
		CharacterScreen.UpdateItemReturn retMove = CharacterScreen.UpdateItemReturn.movenormal;

		string log = string.Empty;
		// A target is accepted only if it is an inventory slot, matches the item's slot type, or
		// is a character drop zone.
		if (container != null && (container.type == Item.EquipType.inventory || container.type == itm.slot || container is CraftyDDCharacter)) {
			log += "got a container: " + container +"\n";
			// The character screen applies the move to the game data and returns how the icon
			// itself should follow.
			retMove = this._cs.UpdateItemPosition(this.mParent.GetComponent<CraftyDDContainer>(), container, this);
			log += "returnaction is " + retMove +"\n";
			if (retMove == CharacterScreen.UpdateItemReturn.movenormal) {
				log += "Container found, parent this object to the container\n";
				this.mTrans.parent = container.transform;
			} else if (retMove == CharacterScreen.UpdateItemReturn.moveback) {
				log += "No valid container under the mouse -- revert the item's parent " + this.mParent +"\n";
				this.mTrans.parent = this.mParent;
				container = this.mParent.GetComponent<CraftyDDContainer>();
			}
		} else {
			log += "No valid container under the mouse -- revert the item's parent\n";
			this.mTrans.parent = this.mParent;
			container = this.mParent.GetComponent<CraftyDDContainer>();
		}

		// Both results have already set the parent above, so moveItem only has to tween into that
		// parent's slot.
		if (retMove == CharacterScreen.UpdateItemReturn.moveback || retMove == CharacterScreen.UpdateItemReturn.movenormal) {
			log += "Moving item " + ie.ToString() + "\n";
			this.moveItem();
		} else if (retMove == CharacterScreen.UpdateItemReturn.delete) {
			log += "Destroying item\n";
			GameObject.Destroy(this.gameObject);
		}

		// Any result but noaction refreshes the whole screen after about half a second, after the
		// 0.2 s tweens have finished.
		if (retMove != CharacterScreen.UpdateItemReturn.noaction) {
			log += "Updating screen in 0.5\n";
			this._cs.UpdateAll(0.51f);
		}
		// An open container window recalculates its limits after every drop attempt, accepted or
		// not.
		if (ContainerItemWindow.inst.isVisible)
		{
			ContainerItemWindow.inst.UpdateLimits();
		}
		Debug.Log(log);
	}

	/// <summary>
	/// Moves an item without dragging: an icon in an inventory slot goes to the container picked
	/// with the hint et_all, and any other icon goes to the first free inventory slot the character
	/// reports.
	/// </summary>
	public void autoequipItem()
	{
		if (this._cs != null)
		{
			// doDropItem needs the source container: the slot the item is in now, not the one an
			// earlier drag started from.
			this.mParent = this.mTrans.parent;
			if (this.mParent.name.Contains("inventory"))
			{
				doDropItem(this._cs.findAutoequipContainer(itm, "et_all"));
			}
			else
			{
				string inv = this._cs.playerChar.findFreeInventorySlot();
				if (inv!= String.Empty)
				{
					doDropItem(this._cs.getContainer(inv));
				}
			}
		}
	}

	/// <summary>
	/// Tweens the icon to its current parent's itemOffset at BaseZ, at scale 1 in inventory and
	/// 1.33 anywhere else, then relays the table, sets needUpdate to 10, has children recheck their
	/// parent and broadcasts StopDrag for the item's slot.
	/// </summary>
	public void moveItem()
	{
		Vector3 targetpos = this.mTrans.localPosition;
		CraftyDDContainer cont = this.mTrans.parent.GetComponent<CraftyDDContainer>();

		targetpos.x = cont.itemOffset.x;
		targetpos.y = cont.itemOffset.y;
		targetpos.z = this.BaseZ;
		TweenPosition.Begin(this.gameObject, 0.2f, targetpos);

		if (this.mTrans.parent.name.Contains("inventory")) {
			Vector3 localScale = this.mTrans.localScale;

			localScale.x = 1f;
			localScale.y = 1f;
			TweenScale.Begin(this.gameObject, 0.2f, localScale);
		} else {
			Vector3 localScale = this.mTrans.localScale;

			localScale.x = 1.33f;
			localScale.y = 1.33f;
			TweenScale.Begin(this.gameObject, 0.2f, localScale);
		}
		this.UpdateTable();
		this.needUpdate = 10;
		this.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
		this.ddReceiverparent.BroadcastMessage ("StopDrag", itm.slot, SendMessageOptions.DontRequireReceiver);
	}

	private void Awake()
	{
		this.mTrans = this.transform;
	}

	/// <summary>
	/// The first drag event remembers the parent, reparents to ddRoot or the global DragDropRoot
	/// when reparent is set, raises Z and broadcasts StartDrag; later events add the pointer delta
	/// scaled by the UI pixel-size adjustment.
	/// </summary>
	protected virtual void OnDrag(Vector2 delta)
	{
		// NGUI gives mouse buttons negative touch IDs (-1 left, -2 right, -3 middle), so this
		// admits touches and the left button only.
		if (UICamera.currentTouchID > -2)
		{
			if (!this.mIsDragging)
			{
				this.mIsDragging = true;
				this.mParent = this.mTrans.parent;
				if (this.reparent)
				{
					if (this.ddRoot == null)
					{
						this.mTrans.parent = DragDropRoot.root;
					}
					else
					{
						this.mTrans.parent = this.ddRoot;
					}
				}
				Vector3 localPosition = mTrans.localPosition;
				localPosition.z = DragDropZ;
				mTrans.localPosition = localPosition;
				this.mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);

				this.ddReceiverparent.BroadcastMessage ("StartDrag", itm.slot, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				this.mTrans.localPosition += (Vector3)delta * UIRoot.GetPixelSizeAdjustment(base.gameObject);
			}
		}
	}

	protected virtual void OnHover(bool isOver)
	{
		// Hovering highlights containers matching the item's slot and lifts the icon; leaving
		// removes the highlight and drops it back to BaseZ.
		if (isOver) {
			this.ddReceiverparent.BroadcastMessage ("HighlightMatchingContainer", itm.slot, SendMessageOptions.DontRequireReceiver);
			Vector3 localPosition = mTrans.localPosition;
			localPosition.z = DragDropZ;
			mTrans.localPosition = localPosition;
		} else {
			this.ddReceiverparent.BroadcastMessage ("UnhighlightContainer", SendMessageOptions.DontRequireReceiver);
			Vector3 localPosition = mTrans.localPosition;
			localPosition.z = BaseZ;
			mTrans.localPosition = localPosition;
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		// mIsDragging is cleared before Drop or OnClick runs, so whether this press was a drag
		// must be captured first.
		bool oldDrag = this.mIsDragging;

		this.mIsDragging = false;
		Collider collider = base.collider;
		// The collider is off while pressed so the raycast on release sees the container under the
		// icon rather than the icon.
		if (collider != null)
			collider.enabled = !isPressed;
		if (!isPressed && oldDrag)
			Drop ();
		if (!isPressed && !oldDrag)
			OnClick ();
	}

	protected virtual void OnClick()
	{
		// Icons whose parent's name starts with "container" never open the item info panel.
		if (!this.mIsDragging && this._cs != null && !this.mTrans.parent.name.StartsWith("container")) {
			ItemInfo.Show(this);
		}
	}

	/// <summary>
	/// Refreshes the visuals from itm; the count label shows the number for stacks above 1, "*0*"
	/// for a count of zero, and stays blank otherwise.
	/// </summary>
	public virtual void updateItem()
	{
		texImage.material = null;
		texImage.mainTexture = itm.image;
		
		if (magicovl != null)
		{
			// The magic overlay shows for magical items, and for recognized items whose base item
			// is identifiable.
			NGUITools.SetActive(magicovl.gameObject, itm.isMagical || (itm.recognized && itm.baseitem.idable));
		}
		
		if (brokenovl != null)
		{
			NGUITools.SetActive(brokenovl.gameObject, itm.isBroken);
		}
		
		if (itm.isStackable && itm.count > 1)
		{
			lblCount.text = itm.count.ToString();
		}
		else if (itm.count == 0)
		{
			lblCount.text = "*0*";
		}
		else
		{
			lblCount.text = string.Empty;
		}
	}
}
