/*
 * Holds one group of player characters with a shared location and spreads party-wide actions over
 * its members: money, experience, damage, healing, inventory, effects, action points, hunger and
 * thirst. Most methods loop over the character list in order and call the matching per-character
 * method, so list order decides who pays, gives up items or receives an item first. The aggregate
 * properties (totalWealth, canMove, activeCount, avgLevel) are recomputed on every read from the
 * characters' attributes. doSave and doLoad pass the save/load call on to every character and then
 * to the location.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;



namespace PRIVIVAN.Model {
	[Serializable]
	public class PartyPart : ISaveLoad {

		public List<PlayerCharacter> character;
		public LocationState loc;
        public string lastTrigger;
        public string guid;

        /// <summary>
        /// An empty dungeon argument leaves the current dungeon unchanged, so a move inside the
        /// same area only updates position and rotation.
        /// </summary>
        public void setLocation(Vector3 coords, float rot, string dungeon = "")
        {
            loc.coords = coords;
            loc.rotation = rot;
            if (dungeon != "")
            {
                loc.dungeon = dungeon;
            }
        }
		
		public PartyPart() {
			character = new List<PlayerCharacter>();
			loc = new LocationState();
            lastTrigger = "";
            // Each construction gets a fresh GUID.
            guid = System.Guid.NewGuid().ToString();
		}
		
		public void doSave() {
			for(int i = 0; i < character.Count; i++) 
			  character[i].doSave();
			loc.doSave();
		}
		public void doLoad() {
			foreach(PlayerCharacter pc in character)
			  pc.doLoad();
			loc.doLoad();
		}

		/// <summary>
		/// Sum of every member's "Geld" attribute, recomputed on each read.
		/// </summary>
		public int totalWealth {
			get {
				int sum = 0;
				for(int i = 0; i < character.Count; i++) 
					sum += character[i].attribs["Geld"].val;
				return sum;
			}
		}
		
		public void changeWealth(int amount) {
            // A debt larger than the whole party's money is rejected before any character's money
            // changes.
            if (amount < 0 && totalWealth < (amount * -1))
            {
                throw new RPGException(CraftyLocalization.Loca("text_notenoughmoney",
					CraftyLocalization.LocaPrice((amount * -1), false, " "),
					CraftyLocalization.LocaPrice(totalWealth, false, " ")
				));
            }

            int twealth = totalWealth;
            MCPIF.LogDiceroll(String.Format("Change Partypart money {0}h {1:+ 0;- 0}h = {2}h", twealth, amount, twealth+amount), ConsoleLogType.money);

			// Gains are split evenly and the remainder goes to the first character: 10 over 3
			// characters gives 3 each and 1 extra to the first, so it ends with 4.
			if( amount >= 0 ) {
				int split = amount / character.Count;
				int remain = amount - (split * character.Count);
				character[0].attribs["Geld"].val += remain;
				foreach(PlayerCharacter p in character)
					p.attribs["Geld"].val += split;
				return;
			}

			int numchar = character.Count;

			// Paying exactly everything zeroes all purses and skips the share loop below.
			if (amount * -1 == totalWealth) {
				foreach(PlayerCharacter p in character)
					p.attribs["Geld"].val = 0;
				return;
			}

            // in this routine things went wrong if the first char in the list
            // didn't have enough money to pay his share, so let's get rid of that!
			while( (amount < 0)) {
				// Integer division truncates toward zero, so -10 over 3 payers gives a share of
				// -3. If the debt is smaller than the number of payers the share would be 0, so
				// the next payer takes the whole rest: -2 over 3 payers is taken as -2 from one
				// character.
				int split = amount / numchar;
				if(split == 0) split = amount;
				foreach(PlayerCharacter p in character) {
					if (amount < 0) {
						if (p.attribs["Geld"].val > 0) {
							// A member whose money does not cover a full share pays out everything
							// it has and drops out of the payer count for the next round.
							if (p.attribs["Geld"].val + split <= 0) {
								// char can't pay half the dept, so he pays whatever he has
								amount += p.attribs["Geld"].val;
								p.attribs["Geld"].val = 0;
								numchar--;
							} else {
								// Both values are negative, so Max takes the smaller debt and a
								// payment never exceeds what is still owed.
								p.attribs["Geld"].val += Mathf.Max(split, amount);
								amount -= split;
							}
						}
					} else {
						break;
					}
				}
			}
		} // end - change wealth

		/// <summary>
		/// With needcanact, characters that cannot act or have escaped are left out of the count
		/// and get nothing, and the award is dropped with a warning if none remain. With divide,
		/// the remainder goes to the character with the lowest XP (the first one on ties): 100 XP
		/// over 3 gives 33 each and 34 to that character.
		/// </summary>
		public void awardXP(string reason, int amount, bool divide=false, bool needcanact=true) {
			int split, remain;
			int ct = character.Count;
			if(needcanact) {
				// reduce character share of cut when they can't act (dead/escaped)
				foreach(PlayerCharacter p in character) {
					if(!p.canAct || p.escaped)
						ct--;
				}
				if(ct <= 0) {
					MCPIF.LogWarning("Trying to award XP to an activeParty that is completely incapacitated, charcnt = "+ct+"/"+character.Count+"!");
					return;
				}
			}
			if(divide) {
				split = amount / ct;
				remain = amount % ct;
			} else {
				split = amount;
				remain = 0;
			}
			int minchar = character[0].id;
			int minxp = character[0].attr("XP");
			for(int i = 1; i<character.Count; i++) {
				if(character[i].attr("XP")<minxp) {
					minchar = character[i].id;
					minxp = character[i].attr("XP");
				}
			}
			
			foreach(PlayerCharacter p in character) {
				if(p.canAct && !p.escaped || !needcanact) {
					if(p.id == minchar)
						p.awardXP(reason, split + remain);
					else
						p.awardXP(reason, split);
				}
			}
		}
		
		public void dealDamage(string reason, Dice amount, Damagetype tp = Damagetype.physical, bool mandatory=false) {
			foreach (PlayerCharacter c in character) {
				c.dealDamage(reason, amount, tp, mandatory);
			}
		}

		/// <summary>
		/// Returns how many characters reported a damaged weapon.
		/// </summary>
		public int DamageWeapon(string reason, int amount=1, bool meleeonly=true, bool mandatory=true) {
			int ret=0;
			foreach (PlayerCharacter c in character) {
				ret += c.DamageWeapon(reason, amount, meleeonly, mandatory) ? 1 : 0;
			}
			return ret;			
		}
		
		public void dealDamage(string reason, int fixedamount, Damagetype tp = Damagetype.physical, bool mandatory=false) {
			foreach (PlayerCharacter c in character) {
				c.dealDamage(reason, fixedamount, tp, mandatory);
			}
		}
		
		/// <summary>
		/// The dice are rolled again for each character, so healing differs per member.
		/// </summary>
		public void healDamage(Dice amount) {
			foreach (PlayerCharacter c in character) {
				c.healDamage(amount.roll(), true, false);
			}
		}
		
		/// <summary>
		/// A character throwing NotImplementedException counts as having a full inventory and the
		/// next one is tried, while other exceptions are logged and also fall through. The item
		/// goes to the first character that accepts it, and NotImplementedException is thrown if
		/// none does, so callers can tell "party full" apart from other errors.
		/// </summary>
		public void addToInventory(Item itm) {
			foreach(PlayerCharacter c in character) {
				try {
					c.addToInventory(itm);
					return;
				} catch (NotImplementedException) {
					// do nothing, try next player
				} catch (Exception e) {
					MCPIF.LogError("Error adding to inventory of character "+c.shortname+": "+e.Message);
				}
			}
			throw new NotImplementedException("No more Space in any inventory of any character in this party!");
		}
		
		/// <summary>
		/// Merges every character's sale list, passing each character's position in the list along.
		/// </summary>
		public ItemSet getInventoryForSale(TraderData td) {
			ItemSet ret = new ItemSet();
			for (int i=0; i<character.Count; i++) {
				ret.entry.AddRange(character[i].getInventoryForSale(td, i).entry);
			}
			return ret;
		}
		
		public ItemSet getInventoryForRepair(float basecost, float valueMult) {
			ItemSet ret = new ItemSet();
			for (int i=0; i<character.Count; i++) {
				ret.entry.AddRange(character[i].getInventoryForRepair(basecost, valueMult, i, true).entry);
			}
			return ret;
		}
		
		public ItemSet getInventoryIdentified(bool unrecognized=true) {
			ItemSet ret = new ItemSet();
			for (int i=0; i<character.Count; i++) {
				ret.entry.AddRange(character[i].getInventoryIdentified(unrecognized, i).entry);
			}
			return ret;
		}
		
	    public void fillUsesType(string which) {
			foreach(PlayerCharacter c in character) 
				c.fillUsesType(which);
		}

		public ItemSet getInventorySelection(bool notequiped = true, int[] filter = null) {
            ItemSet ret = new ItemSet();
            for (int i = 0; i < character.Count; i++)
            {
                ret.entry.AddRange(character[i].getInventorySelection(i, notequiped, filter).entry);
			}
			return ret;
		}

		/// <summary>
		/// Total count of the item over all characters.
		/// </summary>
		public int getItemCount(int itemid, bool includeWorn=false) {
			int num = 0;
			foreach(PlayerCharacter p in character)
				num += p.getItemCount(itemid, includeWorn);
			return num;
		}
		
		/// <summary>
		/// The total is checked first, so nothing is removed unless the whole amount is available.
		/// Items are then taken in list order: needing 5 with A holding 3 and B holding 4, A gives
		/// 3 and B gives 2.
		/// </summary>
		public void removeInventoryItem(int itemid, int count, bool includeWorn=false) {
			int invCount = getItemCount(itemid, includeWorn);
			Item itm = new Item(itemid);

            if (invCount < count)
            {
                throw new RPGException(CraftyLocalization.Loca("text_notenoughitems", itm.name, invCount, count));
            }
			foreach(PlayerCharacter p in character) {
				invCount = p.getItemCount(itemid, includeWorn);
				if(invCount>0) {
					if(invCount>count) {
						invCount = count;
						count = 0;
					} else {
						count -= invCount;
					}
					p.removeItemFromInventory(itemid, invCount, !includeWorn);
					if(count==0)
						return;
				}
			}
		}

		/// <summary>
		/// Returns the first character with the id, or null.
		/// </summary>
		public PlayerCharacter getByID(int id)
        {
			foreach(PlayerCharacter c in character)
				if(c.id==id) return c;
			return null;
		}

		/// <summary>
		/// Characters before a failing one keep the effect. With ignoreerrors the error is only
		/// logged and the loop goes on, otherwise it is thrown again.
		/// </summary>
		public void addDurableEffect(string intname, bool ignoreerrors=false) {
			foreach(PlayerCharacter c in character) {
				try {
					c.addDurableEffect(intname, false);
				} catch(RPGException e) {
					if(ignoreerrors)
						UnityEngine.Debug.LogException(e);
					else throw e;
				}
			}
		}

		public void removeDurableEffect(string intname, bool removeAll=true) {
			foreach(PlayerCharacter c in character)
				c.removeDurableEffect(intname, removeAll);
		}

		/// <summary>
		/// False for an empty party, if any member blocks movement, or if every member needs
		/// carrying.
		/// </summary>
		public bool canMove {
			get {
				int i = character.Count;
				if(i==0) {
					UnityEngine.Debug.LogError("PANIC: Partypart Character Count is zero, shouldn't happen!");
					return false;
				}
				foreach(PlayerCharacter p in character) {
					if(!p.canMoveParty) 
						return false;
					if(p.needCarry)
						i--;
				}
				if(i==0)
					return false;
				return true;
			}
		}

		/// <summary>
		/// Repeats the checks of canMove to name the reason and must follow the same rules. An
		/// empty party gets the "needs carrying" message because its count is already 0.
		/// </summary>
		public string whyCantMove() {
			if(!canMove) {
				int i = character.Count;
				foreach(PlayerCharacter p in character) {
					if(!p.canMoveParty) 
						return "Member "+p.shortname+" blocks movement";
					if(p.needCarry)
						i--;
				}
				if(i==0)
					return "Every Partymember needs carrying, no movement possible";
				return "canMove is False for no reason...";
			}
			return "canMove is true";
		}

		/// <summary>
		/// Each acting character loses the amount, clamped at 0. Returns false if any acting
		/// character had no more AU than the amount: with 5 AU and an amount of 5 it ends at 0 and
		/// the result is false.
		/// </summary>
		public bool removeAU(int amount) {
			bool StillActive = true; //are any characters remaining in the party that can act?
			foreach(PlayerCharacter p in character) {
				if(p.canAct) {
					int au = p.attr("cAU"); 
					if(au >= amount)
						p.attribs["cAU"].val -= amount;
					else
						p.attribs["cAU"].val = 0;
					if(au <= amount)
						StillActive = false;
				}
			}
			return StillActive;
		}
		
		/// <summary>
		/// Reads character[0], so the party must not be empty.
		/// </summary>
		public int lowestAU() {
			int ret = character[0].attr("cAU");
			
			for(int i=1; i<character.Count; i++) {
				ret = Mathf.Min(ret, character[i].attr("cAU"));
			}
			
			return ret;
		}

		public bool runEffectExpiration() {
			bool ret = false;
			foreach(PlayerCharacter c in character) {
				// The call is placed before || so every character's expiration still runs after an
				// earlier one returned true.
				ret = c.runEffectExpiration() || ret;
			}
			return ret;
		}

		public bool runItemExpiration() {
			bool ret = false;
			foreach(PlayerCharacter p in character) {
				ret = p.runItemExpiration() || ret;
			}
			return ret;
		}

		/// <summary>
		/// In max mode the result starts at 0, so only positive effect values can win.
		/// </summary>
		public int getPartyEffect(string type, bool justmax=false) {
			int ret = 0;
			foreach(PlayerCharacter p in character) {
				if(justmax) 
					ret = Mathf.Max(ret, p.getEffect(type));
				else
					ret += p.getEffect(type);
			}
			return ret;
		}

		public void modifyThirst(float mod) {
			foreach(PlayerCharacter p in character) {
				p.modifyThirst(mod);
			}
		}

		public void modifyHunger(float mod) {
			foreach(PlayerCharacter p in character) {
				p.modifyHunger(mod);
			}
		}

		/// <summary>
		/// Throws RPGException for null or for a character not in this party.
		/// </summary>
		public void removeCharacter(PlayerCharacter pc) {
			if(pc!=null) {
				if(character.IndexOf(pc)!=-1) {
					character.Remove(pc);
					return;
				} else {
					throw new RPGException("Character "+pc+" not found in PartyPart");
				}
			} else {
				throw new RPGException("Can't remove null character");
			}
		}

		/// <summary>
		/// A null character is ignored, and a new member gets its values recalculated.
		/// </summary>
		internal void addCharacter(PlayerCharacter pc) {
			if(pc!=null) {
				character.Add(pc);
				pc.addCharRecalc();
			}
		}

		/// <summary>
		/// Returns null, not an empty list, when no character produced a message; each message is
		/// paired with its character.
		/// </summary>
		internal List<WhoWhat> runHungerAndThirst(int delta) {
			List<WhoWhat> ret = null;
			foreach(PlayerCharacter p in character) {
				List<string> ann = p.applyHungerAndThirst(delta);
				if(ann != null) {
					if(ret==null) ret = new List<WhoWhat>();
					foreach(string a in ann) 
						ret.Add(new WhoWhat(p, a));
				}
			}
			return ret;
		}

		/// <summary>
		/// A non-empty party with no one able to act counts as dead even if some are not marked
		/// dead. An empty party also returns true.
		/// </summary>
		public bool PartyIsDead()
		{
			if (character.Count > 0 && activeCount == 0) 
				return true;
			foreach (PlayerCharacter pc in character) {
				if (!pc.isDead)
					return false;
			}
			return true;
		}

		public void SanitizeParty()
		{
			foreach (PlayerCharacter pc in character) 
				pc.SanitizeEffects();
		}

		/// <summary>
		/// Counts canAct only, so escaped members that can still act are included.
		/// </summary>
		public int activeCount {
			get {
				int cnt = 0;
				foreach(PlayerCharacter p in character) 
					if(p.canAct)
						cnt++;
				return cnt;
			}
		}
		
		public int avgLevel {
			get {
				int sumlvl = 0;
				foreach(PlayerCharacter p in character)
					sumlvl += p.level;
				// Integer division, so the average is rounded down.
				return sumlvl / character.Count;
			}
		}
	}
} // ns PRIVIVAN.Model
