/*
 * Wraps a Character for one fight and holds its per-round battle state: board position and
 * occupied tiles, facing, initiative, current BP, and the remaining block, ranged and melee
 * actions. rollIni fills these counters at round start, and canAttack checks them against grid
 * distance. setPosition and updateOccupation keep Tile.hasCharacter in step with where the
 * character stands; grounded and IsDead mark when that must be redone. applyCritFail rolls 2W6 and
 * executeCritFail turns the roll into weapon destruction, weapon loss, a fall, a stumble or
 * self-injury, each added as a durable effect. NPC and player logic is split on isnpc, which tests
 * the wrapped character's runtime type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	public class BattleCharacter
	{
		private Character _char;
		private Point pos;
		/// <summary>
		/// Board points whose hasCharacter flag this object manages; setPosition resets it to the
		/// single current position.
		/// </summary>
		private List<Point> occ;
		private string bcres;
		
	
		
		public FaceDir facing;
		public int mid;
		public int ini;
		public bool turndone;
		public int currBP;
        private bool _grounded;
		/// <summary>
		/// Set when grounded or death changes how the character blocks the board; only
		/// updateOccupation clears it, and callers read it through NeedOccupationUpdate.
		/// </summary>
		private bool _needOccUpdate;
        public int blocksLeft;
		public int rangedLeft;
        public int meleeLeft;
		
		[XmlIgnore]
		public UnityEngine.Object visual;
		[XmlIgnore]
		public string selSpell;
		[XmlIgnore]
		public string lastBumblerType;
		[XmlIgnore]
		public int selSpellSetting;
		[XmlIgnore]
		public ActionChoice chosenaction;
		[XmlIgnore]
		public bool needEquipUpdate;
		
		public int uniqueid;
		
		public bool weaponBroken;
		public bool weaponLost;
		
		public event Action OnWeaponBroken;

        /// <summary>
        /// The setter touches no tiles. It only raises the refresh flag, so a caller must run
        /// updateOccupation before the board shows the change.
        /// </summary>
        public bool grounded
        {
            get { return _grounded; }
            set
            {
                _grounded = value;
                _needOccUpdate = true;
            }
        }

        public bool NeedOccupationUpdate { get { return _needOccUpdate; } }

		public bool teamnpc = true;
		



		
		public bool isnpc {get{ return _char is NonPlayerCharacter; }}
		
		/// <summary>
		/// NPCs are always AI-driven. A player character is AI-driven while it has a possession
		/// effect or is a companion; otherwise the player controls it.
		/// </summary>
		public bool aicontrolled
		{
			get
			{
				if(isnpc)
					return true;
				// assert: isn't npc
				PlayerCharacter ppc = pc;
				
				if(ppc.hasDurableEffectOfType(DurableEffectBase.Type.possession))
					return true;
				
				if(ppc.isCompanion) 
					return true;
				
				return false;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether can enquene at end or not.
		/// </summary>
		/// <value><c>true</c> if allow enqueue at end; otherwise, <c>false</c>.</value>
		public bool AllowEnqueueAtEnd{ get; set; }
		
		bool _isdead;
		/// <summary>
		/// Setting true also forces grounded, so once updateOccupation runs the body no longer
		/// blocks its tile. Setting false leaves grounded as it was.
		/// </summary>
		public bool IsDead { get { return _isdead; } 
			set 
			{ 
				_isdead = value;
				if(value) {
					_grounded = true;
					_needOccUpdate = true;
				}
			} 
		}
		
		/// <summary>
		/// Leaves _char null, so isnpc is false and members that read chara or pc need a character
		/// assigned first, for example through the npc setter.
		/// </summary>
		public BattleCharacter(){
			occ = new List<Point>(0);
			_grounded = false;
			this.AllowEnqueueAtEnd = true;
			this.IsDead = false;
			_needOccUpdate = false;

            visualMessages = new List<string>();
		}


        /// <summary>
        /// Links both ways through _char.bc, so the character and this wrapper refer to each other.
        /// mid numbers repeated NPCs in cname, and the character's stored stance is applied again
        /// as a durable effect.
        /// </summary>
        public BattleCharacter(Character basechar, int _mid=0)
		{
			_char = basechar;
			_char.bc = this;
			this.mid = _mid;
			occ = new List<Point> (1);
        	teamnpc = true;
			this.IsDead = false;
			_needOccUpdate = false;

			bcres="battle/" + basechar.battleCharResource;
			// Random.Range with int bounds excludes the upper bound, so facing is one of the eight
			// values 0 to 7.
			this.facing = (FaceDir)UnityEngine.Random.Range(0,8);
			this.AllowEnqueueAtEnd = true;
			SetBattleStance(basechar.battleStance);

            visualMessages = new List<string>();
		}
		
		/// <summary>
		/// Stores the stance on the character and adds the effect named from it; for example,
		/// stance 2 adds "battlestance_2".
		/// </summary>
		public void SetBattleStance(int newstance)
		{
			_char.battleStance = newstance;
			_char.addDurableEffect("battlestance_"+_char.battleStance);
		}

		void writeToLog(string txt)
		{
            MCPIF.LogDiceroll(txt, ConsoleLogType.general);
		}
		
		public void ResetForRoundStart()
		{
			this.AllowEnqueueAtEnd = true;
		}
		
		/// <summary>
		/// Rolls Dice(6,0,1) and then adds the base initiative and the ini attribute. For example,
		/// base 10, roll 4 and bonus 2 give ini 16. It also clears turndone, reloads currBP from
		/// the BP attribute and resets the action counters.
		/// </summary>
		public void rollIni()
		{
			Dice d = new Dice(6,0,1);
			this.ini = d.roll();
			// The log is written before the additions, while ini still holds only the roll.
			writeToLog(string.Format("Initiative {0}: {1} + {2} roll + {3} bonus = {4}",
				cname, _char.initiativeBase, this.ini, _char.attr("ini"),
				_char.initiativeBase+ini+_char.attr("ini")));
			this.ini += _char.initiativeBase;
			this.ini += _char.attr("ini");
			this.turndone = false;
			this.currBP = _char.attr("BP");
			if(isnpc) {
				this.blocksLeft = 1;
				// NPCs with a shot count use it; otherwise they use their throw count. For
				// example, numshot 0 and numthrow 2 give rangedLeft 2. Player characters get one
				// action of each kind.
				this.rangedLeft = (npc.def.numshot>0)?npc.def.numshot:npc.def.numthrow;
				this.meleeLeft = npc.def.numatk;
			}
			else {
                this.blocksLeft = 1;
                this.rangedLeft = 1;
                this.meleeLeft = 1;
			} 
		}
		

		
		/// <summary>
		/// The setter passes a null board, so setPosition falls back to the board of the current
		/// battle state.
		/// </summary>
		public Point position {
			get { return pos; }
			set { this.setPosition(value, null); }
		}
		


		
		public Character chara { get { return _char; }}
		
		public NonPlayerCharacter npc { get { 
											return isnpc?((NonPlayerCharacter)_char):null; 
										}
										set {
											_char = value;
										}
		}
		
		public PlayerCharacter pc { get { return isnpc?null:((PlayerCharacter)_char); }}
		
		/// <summary>
		/// Adds the number only for NPCs with mid above zero, for example "Orc 2"; mid 0 and player
		/// characters give the bare short name.
		/// </summary>
		public string cname { get { 
									if(isnpc && mid > 0) 
										return string.Format("{0} {1}",_char.shortname, mid); 
									return _char.shortname; 
								}}
		
		
		/// <summary>
		/// Frees the old tiles first, then makes the new position the only occupied point and marks
		/// it. Every occupied point must be a key of the board, or the Dictionary indexer throws.
		/// If no board can be found, only pos and occ change.
		/// </summary>
		public void setPosition(Point newpos, Dictionary<Point, Tile> board) {
			if(board == null)
				board = MCPIF.cp.bs.board;
			if(board != null)
        		foreach(Point p in occ)
            		board[p].hasCharacter = false;
            pos = newpos;
            occ.Clear();
            occ.Add(pos);
            if(board != null)
            	updateOccupation(board);
		}

        /// <summary>
        /// Writes !grounded into each tile, so a grounded or dead character stops making tiles
        /// impassable and no longer blocks sight through Tile.Passable and Seethrough.
        /// </summary>
        public void updateOccupation(Dictionary<Point, Tile> board)
        {
            foreach (Point p in occ)
                board[p].hasCharacter = !grounded;

            _needOccUpdate = false;
        }
		
		/// <summary>
		/// this contains the name of the sprite containing the already assembled
		/// battle character image. for npcs, this is just the resource
		/// the pcs will update this during loading of a fight
		/// </summary>
		/// <returns>The battle char resource.</returns>
		public string visualCharResource { get { 
									
									return bcres; 
		} }

		public void checkWeaponReady()
		{
			if(isnpc) {
				Debug.Log("BChar checkWeaponReady: NPCs always ready");
			}
			else
				pc.checkWeaponReady();
		}
		
		public bool HasWeaponInHand()
		{
			if(isnpc)
				return true;
			
			return pc.HasWeaponInHand();
		}

		/// <summary>
		/// Runs only for player characters holding something in the weapon slot. It consumes ammo
		/// and thrown weapons, then recomputes inventory weight and runs sanitycheck.
		/// </summary>
		public void weaponPostAttackHandling(BattleState bs)
		{
			// ammo update
			if(!isnpc) 
				if(pc.inventory["weapon"]!=null) {
					Item it = pc.inventory["weapon"];
					Item shield = pc.inventory["shield"];

					// does the weapon require ammo, and is shield item??
					if(pc.hasItemEffect("needammo").Count > 0)
					{
						Debug.Log("Reducing Shield Item " + shield.name + " count " + shield.count.ToString() + " by 1");
						// With a needammo weapon, the shield slot holds the ammo stack. One piece
						// is used per attack, and the slot is emptied when the count reaches zero.
						pc.inventory["shield"].count--;
						if(shield.count <= 0)
							pc.inventory["shield"] = null;
					}
				 	// A thrown weapon leaves the stack in any case. A copy goes to the battle loot
				 	// only when checkBF() returns false. For example, a stack of 3 drops to 2.
				 	if(pc.hasItemEffect("throwing").Count > 0)
					{						
						// boomerang is destroyed
						if(!it.checkBF()) {
							// throwing weapon does not get destructed on BF check success
							bs.loot.AddItem(new Item(it));
						}
						it.count--;
						if(it.count <= 0)
							pc.inventory["weapon"] = null;
					}
					
					pc.updateInventoryWeight();
					pc.sanitycheck();
				}


		}
		
		/// <summary>
		/// this is the final battle char image, it's not assembled each time as the build data
		/// the battlecharres does have this. we need this, as we need to actually address the image
		/// in spritemanager, which want to have this so we only load once for each char.
		/// 
		/// </summary>
		/// <value>The image resource for this char.</value>
		public string imageCharResource { 
			// For NPCs, the order is the monster picture if one is set, then a skeleton portrait
			// for the skeleton accessory resource, then the orc portrait by default.
			get {
				if(this.isnpc) {
					if(npc.def.monsterpic != "")
						return "battle/monsterportrait/"+npc.def.monsterpic;
					else if(bcres == "battle/skeleton_accessory")
						return "battle/monsterportrait/skeleton";
					return "battle/monsterportrait/orc";
				}
				else
					// must be for a liegemember
					return pc.charpic;
			}		
		}
		
		public bool isRanged {
			get
			{
				if(isnpc) {
					// An NPC counts as ranged only when it has shots or throws and its current
					// weapon mode is the matching one.
					return (npc.def.numshot > 0 && npc.currentWeapon==cAttackType.ranged) ||
						(npc.def.numthrow > 0 && npc.currentWeapon==cAttackType.throwing);
				}
				else {
					return pc.isRangedWeapon;
				}
			}
		}
		

		
		public bool canAttack(BattleCharacter bc, cAttackType att)
		{
			// A magic attack checks only the ranged counter. There is no distance test.
			if(att == cAttackType.magic) {
				return (this.rangedLeft >= 1);
			}
			Vector2 diff = new Vector2(bc.position.X-pos.X,bc.position.Y-pos.Y);
			// A ranged attack needs a Euclidean distance of at least 2: (2,0) qualifies, but (1,1)
			// at about 1.41 does not. Melee needs a squared distance of 1, so only orthogonal
			// neighbours count, because a diagonal gives 2.
			if(att != cAttackType.melee)
				return diff.magnitude >= 2 && !(this.rangedLeft <1);
			else // melee
				return diff.sqrMagnitude == 1 && !(this.meleeLeft <1);
		}

		/// <summary>
		/// Chooses the attack kind from the character itself: magic first if it can cast, then
		/// ranged weapons, and melee otherwise.
		/// </summary>
		public bool canAttack(BattleCharacter bc)
		{
			if(chara.canDoMagic) {
				return (this.rangedLeft >= 1);
			}
			Vector2 diff = new Vector2(bc.position.X-pos.X,bc.position.Y-pos.Y);
			if(isRanged)
				return diff.magnitude >= 2 && !(this.rangedLeft <1);
			else // melee
				return diff.sqrMagnitude == 1 && !(this.meleeLeft <1);
		}
		
		public bool canDefend() {
			return blocksLeft > 0;
		}

        /// <summary>
        /// Returns true only when the weapon actually breaks; docheck false forces the break. NPC
        /// types 1 and 3, unarmed NPCs, "waffenlos" fighters, unbreakable items and an empty weapon
        /// slot never break.
        /// </summary>
        public bool weaponBreak(bool docheck=true)
        {
            if (isnpc)
            {
                if(npc.def.type == 1 /*geister */
                   || npc.def.type == 3 /* rattenzombie */) {
                    MCPIF.LogDiceroll(string.Format("{0} weapon unbreakable or natural", chara.shortname), ConsoleLogType.effect); // custom rule
                    return false;
                }
                if (npc.currentWeapon != cAttackType.unarmed)
                {
                    // Starting at 2 means a skipped check counts as a roll at or below 4, so the
                    // weapon breaks.
                    int dr = 2; // diceroll result

                    if (docheck)
                        dr = Dice.roll("2W6");
                    if (dr <= 4)
                    {
                        npc.destroyWeapon();
                        this.weaponBroken = true;
                        this.needEquipUpdate = true;
						MCPIF.LogDiceroll(string.Format("{0} weapon broken", chara.shortname), ConsoleLogType.effect);
                        return true;
                    }
					MCPIF.LogDiceroll(string.Format("{0} weapon breakcheck passed, BF increased", chara.shortname), ConsoleLogType.effect);
                }
            }
            else {
                if(this.pc.currentWeaponSkill == "waffenlos") {
					 MCPIF.LogDiceroll(string.Format("{0} weapon natural", chara.shortname), ConsoleLogType.effect);
                     return false;
                }
                Item itm = pc.inventory["weapon"];
                if(itm != null && itm.isUnbreakable) {
					 MCPIF.LogDiceroll(string.Format("{0} weapon unbreakable", chara.shortname), ConsoleLogType.effect);
                     return false;
                }
                if (itm != null)
                {
                    int dr = 1; // diceroll result
                    // A failed checkBF, or a skipped check, breaks the item. The broken event
                    // fires before the flags are set and sanitycheck runs.
                    if(!docheck || itm.checkBF(ref dr)) {
                        itm.isBroken = true;
                        InvokeWeaponBrokenEvent();
                        this.weaponBroken = true;
                        this.needEquipUpdate = true;
						MCPIF.LogDiceroll(string.Format("{0} weapon broken", chara.shortname), ConsoleLogType.effect);
						this.pc.sanitycheck();
                        return true;
                    }
                    // The weapon survived. A result of 12 leaves BF unchanged, and any lower
                    // result raises it by one.
                    if (dr < 12) {
                        itm.BF++;
					    MCPIF.LogDiceroll(string.Format("{0} weapon breakcheck passed, BF increased to {1}", chara.shortname, itm.BF), ConsoleLogType.effect);
                    }
                    else
					    MCPIF.LogDiceroll(string.Format("{0} weapon breakcheck passed with 12, BF stays at {1}", chara.shortname, itm.BF), ConsoleLogType.effect);
                }
            }
            return false;
        }

        public void placeWeaponInLoot(BattleState bs)
        {
            this.weaponLost = true;
            this.needEquipUpdate = true;
            bs.loot.AddItem(new Item(pc.inventory["weapon"]));
			pc.inventory["weapon"] = null;
			pc.sanitycheck();
        }
		
		/// <summary>
		/// npc or pc destroys weapon. returns 12 if already npc fist
		/// or pc "waffenlos" is used, or the weapon is unbreakable
		/// in this case, the border case is handled in applyCritFail
		/// </summary>
		int critfail_destroyWeapon()
		{
			// Returns 0 only when a weapon was actually destroyed. executeCritFail checks just for
			// 0, so on any other value a roll of 2 falls through to the fall result.
			if(isnpc) {
                if(npc.def.type == 1 /*geister */
                   || npc.def.type == 3 /* rattenzombie */) {
                    return 12; // custom rule
                }
                if (npc.currentWeapon != cAttackType.unarmed)
                {
                    this.weaponBroken = true;
					npc.destroyWeapon();
                    this.needEquipUpdate = true;
					npc.addDurableEffect("fumble_weapondestroyed");
                }
				else {
					return 9;
				}
            }
			else {
                if(this.pc.currentWeaponSkill == "waffenlos") {
                     return 12;
                }
                if(pc.inventory["weapon"].isUnbreakable) {
                     return 9;
                }
				pc.addDurableEffect("fumble_weapondestroyed");
			    this.weaponBroken = true;
				this.needEquipUpdate = true;
				pc.inventory["weapon"].isBroken = true;
                InvokeWeaponBrokenEvent();
                pc.sanitycheck();
            }
    		return 0;
		}

        private void InvokeWeaponBrokenEvent()
        {
            if (OnWeaponBroken != null)
                OnWeaponBroken();
        }

		/// <summary>
		/// loses weapon. returns 4 if fist used for npc, 9 if pc uses fist ("waffenlos")
		/// or if weapon is unbreakable (wunderwaffe - border case handled in apply critfail)
		/// </summary>
		int critfail_loseWeapon(BattleState bs)
		{
            // Returns 0 when the weapon was lost. Otherwise the 9 or 10 roll matches no later
            // branch in executeCritFail, so the fumble has no effect.
            if (isnpc)
            {
                if(npc.def.type == 1 /*geister */
                   || npc.def.type == 3 /* rattenzombie */
                   || npc.currentWeapon == cAttackType.unarmed) {
                    return 4; // custom rule: they don't get this ever
                }
                this.weaponLost = true;
                this.needEquipUpdate = true;
                npc.destroyWeapon();
				npc.addDurableEffect("fumble_weaponlost");
            }
            else {
                if(this.pc.currentWeaponSkill == "waffenlos") {
                     return 4;
                }
				pc.addDurableEffect("fumble_weaponlost");
                placeWeaponInLoot(bs);
            }
			return 0;
		}
		
		/// <summary>
		/// generates selfhurt critfail
		/// </summary>
		
		void critfail_selfhurt(bool doubledam)
		{	
			// The damage comes from the NPC's first attack or the player's current weapon. A hard
			// self-hit doubles the dice multiplier before the damage is applied to the character.
			Dice dmg;
			if(isnpc) {
				dmg = npc.getCurrentDamage(1);
            }
            else {
				dmg = pc.currentWeaponDamage;
			}
			if(doubledam)
				dmg.multiplier *= 2.0f;
			chara.dealDamage("critfail selfhurt", dmg, Damagetype.physical);

		}

        /// <summary>
        /// Player characters skip fumbles when the difficulty setting disables them; NPCs always
        /// fumble.
        /// </summary>
        public void applyCritFail(BattleState bs)
        {
			if(!isnpc && !MCPIF.diff.Fumble)
				return;
            int rolres = Dice.roll("2W6");
            // Only the change in the ini attribute caused by the fumble is carried into this
            // round's ini. For example, if the added effect lowers the attribute from 2 to 0, an
            // ini of 15 becomes 13.
            int oldini = this.chara.attr("ini");
			this.executeCritFail(bs, rolres);
			this.ini += this.chara.attr("ini") - oldini;
        }

        /// <summary>
        /// Maps a 2W6 result to an outcome: 2 destroys the weapon, 9 or 10 loses it, 3 to 5 is a
        /// fall, 6 to 8 a stumble, 11 self-injury, and 12 double self-injury. Results below 2 also
        /// fall, and results above 12 do nothing.
        /// </summary>
        public void executeCritFail(BattleState bs, int effres)
        {
            if (effres == 2)
            {
                if(critfail_destroyWeapon() == 0) {
					this.lastBumblerType = "destroyweapon";
					MCPIF.LogDiceroll(string.Format("CritFail Rollres 2, Weapon of {0} destroyed, INI-4",
						this.chara.shortname), ConsoleLogType.general);
					Debug.Log(string.Format("{0} broke weapon, wl {1}, wb {2}", 
						this.chara.shortname, this.weaponLost, this.weaponBroken));
					return;
				}
            }
            if (effres >= 9 && effres <= 10)
            {
				if(critfail_loseWeapon(bs) == 0) {
					this.lastBumblerType = "loseweapon";
					MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, Weapon of {1} lost, INI-2", 
						effres, this.chara.shortname), ConsoleLogType.general);
					Debug.Log(string.Format("{0} lost weapon, wl {1}, wb {2}", 
						this.chara.shortname, this.weaponLost, this.weaponBroken));
					return;
				}
            }
            if (effres <= 5)
            {
				chara.addDurableEffect("fumble_falldown");
					this.lastBumblerType = "fall";
					MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, {1} falling, INI-6", 
						effres, this.chara.shortname), ConsoleLogType.general);
				return;
			}
            if (effres <= 8)
            {
				chara.addDurableEffect("fumble_stumble");
					this.lastBumblerType = "stumble";
					MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, {1} stumbling, INI-2", 
						effres, this.chara.shortname), ConsoleLogType.general);
				return;
			}
            if (effres == 11)
            {
				chara.addDurableEffect("fumble_selfhurt");
				this.lastBumblerType = "selfhurt";
                critfail_selfhurt(false);
					MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, {1} injures on own weapon, INI-3", 
						effres, this.chara.shortname), ConsoleLogType.general);
				return;
			}
            if (effres == 12)
            {
				chara.addDurableEffect("fumble_selfhurthard");
					this.lastBumblerType = "selfhurthard";

                critfail_selfhurt(true);
				MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, {1} heavily injures on own weapon, INI-4", 
						effres, this.chara.shortname), ConsoleLogType.general);
				return;
			}
        }

        /// <summary>
        /// A wrapper without a character prints as "BattleCharacter()".
        /// </summary>
        public override string ToString()
        {
            string name = "";
            if (this._char != null)
                name = this._char.shortname;

            return "BattleCharacter(" + name + ")";
        }



        public List<string> visualMessages;

		/// <summary>
		/// gets the string describing the current attacks numbers
		/// </summary>
		/// <value>The npc current damage.</value>
        public Dice npcCurrentDamage
        {
            get
            {
                int attackNum = 1;
                // For NPCs only. With numatk 3, meleeLeft 3 or 2 gives attack 1, and meleeLeft 1
                // or 0 gives attack 2; a single-attack NPC always uses attack 1.
                if (this.npc.def.numatk > 1 && this.meleeLeft < npc.def.numatk - 1)
                    attackNum++;
                return this.npc.getCurrentDamage(attackNum);
            }
        }
	}
}
