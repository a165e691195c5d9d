using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace PRIVIVAN.Model {
	public class BattleState : ISaveLoad {

		[System.Xml.Serialization.XmlIgnore]
		public Dictionary<Point, Tile> board;
		[System.Xml.Serialization.XmlIgnore]
		public List<Point> startposition;
		[System.Xml.Serialization.XmlIgnore]
		public int startposRadius;
		public List<Point> escape;
		public string arenaname;
		public List<BattleCharacter> chars;
		public int round = 0;
		public List<int> initiativequeue;
		public int xp = 0;
		public int avgPartyLevel = 1;
		public ItemSet loot;

		[System.Xml.Serialization.XmlIgnore]
		public string catkNoDamageReason = "";
		[System.Xml.Serialization.XmlIgnore]
		public string catkResult;
		[System.Xml.Serialization.XmlIgnore]
		public int catkDamage;
		// UI Display. 1 for stun, 2 for ueberrennen, 0 normal attack
		[System.Xml.Serialization.XmlIgnore]
		public int catkSpecial;
		[System.Xml.Serialization.XmlIgnore]
		public bool catkDidBlock;
		[System.Xml.Serialization.XmlIgnore]
		public BattleResult result;
		public BattleAI npcai;
		public BattleAI pcai;
		public int uniqueidcounter = 0;
		private Point startposPC = null;
		private Point startposNPC = null;
		[System.Xml.Serialization.XmlIgnore]
		public BattleCharacter spawn;
		public bool queueNeedResort;
		public List<FightMonster> MonsterSpawnQueue { get; set; }
		public Point boardsize { get; set; }

		public BattleState() {
			chars = new List<BattleCharacter>();
			loot = new ItemSet();
			pcai = new BattleAI();
			npcai = new BattleAI();
			xp = 0;
			uniqueidcounter = 0;
			round = 0;
			avgPartyLevel = 1;
			startposPC = null;
			startposNPC = null;
			weaponsUsed = new List<usedWeap>();
			MonsterSpawnQueue = new List<FightMonster>();
		}

		public void doSave() {
			// Unity uses its own serialization for saving. all fields must be marked with XMLIGNORE to prevent double saving.
		}

		public void doLoad() {
			// called by the unity savegame system after deserialization. only use to restore transient non-serialized (xmlignore) fields
			initializeAI();
		}

		public void initializeBoard(Tile[] tiles) {
			board = new Dictionary<Point, Tile>(tiles.Length);
			Point bsize = new Point(0, 0);
			foreach (Tile t in tiles) {
				board.Add(t.LocationStraight, t);
				if (t.LocationStraight.X + 1 > bsize.X) {
					bsize.X = t.LocationStraight.X + 1;
				}
				if (t.LocationStraight.Y + 1 > bsize.Y) {
					bsize.Y = t.LocationStraight.Y + 1;
				}
			}
			boardsize = bsize;
		}
		/* randomly pick start position from list and create battle character from player character.
		* Roll iniative!
		*/
		public void initializeChars(List<PlayerCharacter> pcs, int forcestartpos = -1) {
			if (board == null) {
				throw new UnityEngine.MissingReferenceException("Board uninitialized!");
			}
			if (forcestartpos != -1) {
				startposPC = startposition[forcestartpos];
			} else { // neither empty or -1
				// Picks again until the party start differs from the monster start, so the two
				// sides never share a centre; with only one start position and the monsters
				// already placed this loops forever.
				while (startposPC == null || (startposNPC != null && startposPC.X == startposNPC.X && startposPC.Y == startposNPC.Y)) {
					startposPC = startposition[UnityEngine.Random.Range(0, startposition.Count)];
				}
			}
			string list = "Current Board contains: \n";
			foreach (Point p in board.Keys) {
				list += p + " ";
			}
			UnityEngine.Debug.LogWarning(list);

			int lvlsum = 0;
			int lvlcount = 0;
			foreach (PlayerCharacter pc in pcs) {
				// Characters who cannot act only join when they carry the spectator effect.
				if (pc.canAct || pc.hasDurableEffect("endbattle_spectator")) {
					lvlsum += pc.EffectiveLevel;
					lvlcount++;
					pc.escaped = false;
					BattleCharacter bc = new BattleCharacter(pc);
					bc.OnWeaponBroken += OnWeaponBrokenCallback;
					bc.teamnpc = false;
					bc.uniqueid = uniqueidcounter++;
					// GenerateRandomSpawnPos throws RPGException after 100 misses, which here
					// aborts setup part way; characters added so far stay in chars.
					Point ppos = GenerateRandomSpawnPos(startposPC, startposRadius, bc.cname);
					bc.setPosition(ppos, board);
					chars.Add(bc);
				}
			}
			// Divides by the characters who joined; with none the average is 0.
			avgPartyLevel = Mathf.RoundToInt(lvlsum * 1.0f / Mathf.Max(1, lvlcount));
		}
		/* randomly pick start position from list and create battle character from non player character
		* Roll iniative again!
		* 
		* Also: entered Escape-Points can be used for random NPC spawn locations, without checking for occupancy!
		*/
		public void initializeOpps(List<FightMonster> npcs, int forcestartpos = -1) {
			if (board == null) {
				throw new UnityEngine.MissingReferenceException("Board uninitialized!");
			}
			if (forcestartpos != -1) {
				startposNPC = startposition[forcestartpos];
			} else { // neither empty or -1
				// Here startposPC is read without a null check, so initializeChars must have run
				// first unless a start position is forced.
				while (startposNPC == null || (startposNPC != null && startposPC.X == startposNPC.X && startposPC.Y == startposNPC.Y)) {
					startposNPC = startposition[UnityEngine.Random.Range(0, startposition.Count)];
				}
			}

			foreach (FightMonster fightMonster in npcs) {
				if (fightMonster.startin <= 1) {
					SpawnFightMonster(fightMonster);
				} else {
					UnityEngine.Debug.Log("Adding monster (id: " + fightMonster.monsterid + ") to delayed spawn queue. spawnRound: " + fightMonster.startin);
					MonsterSpawnQueue.Add(fightMonster);
				}
			}
		}

		private void SpawnFightMonster(FightMonster fightMonster, bool onEscapeFields = false) {
			NonPlayerCharacter npc = new NonPlayerCharacter();
			npc.monsterid = fightMonster.monsterid;
			npc.IsDebugNPC = fightMonster.IsDebugMonster;
			npc.initMonster();
			MCPIF.LogDiceroll(string.Format("Created new Monster: {0} ({1}): LE {2}/{5} AE {3}/{6} MU {4}", npc.shortname, npc.monsterid, npc.attr("LE"), npc.attr("AE"), npc.attr("MU"), npc.attr("cLE"), npc.attr("cAE")), ConsoleLogType.general);

			BattleCharacter npcbc = new BattleCharacter(npc);
			npcbc.uniqueid = uniqueidcounter++;
			npcbc.teamnpc = true;
			Point nextNpcStartPosition = GenerateRandomSpawnPos(startposNPC, startposRadius, npcbc.cname, onEscapeFields);
			npcbc.setPosition(nextNpcStartPosition, board);
			chars.Add(npcbc);

			AddBattleCharacterToAI(npcbc);

		}

		private void SpawnFightMonsterSafe(FightMonster fightMonster, bool onEscapeFields = false) {
			try {
				SpawnFightMonster(fightMonster, onEscapeFields);
			} catch (RPGException e) {
				UnityEngine.Debug.LogError("Failed to spawn monster (id: ). Exception: " + e);
			}
		}

		private Point GenerateRandomSpawnPos(Point startPosCenter, int radius, string characterLogName, bool onEscapeFields = false) {
			bool foundPos = false;
			int trycount = 100;
			Point pos = new Point(0, 0);
			string log = "";

			// Each try picks one random tile in the square of side 2*radius+1 around the centre,
			// or a random escape point; after 100 tries the search fails. Example: centre (5,5),
			// radius 2 gives X and Y in 3..7, as the upper bound of Random.Range on ints is
			// exclusive, hence the +1.
			while (!foundPos && trycount > 0) {
				trycount--;
				// With no escape points the normal square is used, even when escape fields were
				// asked for.
				if (!onEscapeFields || escape.Count == 0) { // get center position from battle description and add size multiplier
					pos.X = UnityEngine.Random.Range(startPosCenter.X - radius, startPosCenter.X + radius + 1);
					pos.Y = UnityEngine.Random.Range(startPosCenter.Y - radius, startPosCenter.Y + radius + 1);
				} else { //pick escape point randomly
					Point escPoint = escape[UnityEngine.Random.Range(0, escape.Count)];
					pos.X = escPoint.X;
					pos.Y = escPoint.Y;
				}

				//prevent nullref errors if the random positions are out of the board
				if (board.ContainsKey(pos) && board[pos].Passable) {
					//position is on the board, and not occupied or obstructed for ground crawlers
					foundPos = true;
				} else {
					if (!board.ContainsKey(pos)) {
						log += "Field " + pos + " not on the board for " + characterLogName + "\n";
					} else {
						log += "Field " + pos + " impassable or nonexist for " + characterLogName + ": " + board[pos].hasCharacter + " / " + board[pos].hasObstacle + "\n";
					}
				}
			}
			if (!foundPos) {
				UnityEngine.Debug.LogError("Passing log: \n" + log);
				throw new RPGException("No start position found with " + startPosCenter + " / " + radius);
			}

			return pos;
		}

		private void setCharacterPosition(BattleCharacter bc, Point startpos, bool findaroundpoint = false) {
			if (!findaroundpoint) {
				if (board.ContainsKey(startpos) && board[startpos].Passable) {
					bc.position = startpos;
				} else {
					throw new RPGException("Start Position " + startpos + " is occupied, no spawn of "
						+ bc.chara.shortname + " possible");
				}
			} else {
				// spiral up around startpos to find another free startpos;
				int radius = 1;
				bool found = false;
				int trycount = 100;
				while (!found && trycount > 0) {
					for (int i = startpos.X - radius; i <= startpos.X + radius; i++) {
						for (int j = startpos.Y - radius; j <= startpos.Y + radius; j++) {
							Point np = new Point(i, j);
							// Compares hash codes, not points, so any tile whose hash matches
							// startpos is skipped as well.
							if (np.GetHashCode() != startpos.GetHashCode()) {
								// trycount only drops on tiles that fail, so at most 100 rejected
								// tiles are examined in all, across radii; radius grows by one per
								// ring, and each ring rescans the inner tiles.
								if (board.ContainsKey(np) && board[np].Passable) {
									bc.position = np;
									found = true;
									break; //break inner for loop and while loop
								} else {
									trycount--;
								}
							}
						}
						if (found)
							break; //break outer for loop and while loop
					}
					if (found)
						break;
					radius++;
				}
				if (!found) {
					throw new RPGException("Start Position " + startpos
						+ " searched until radius " + radius + ", all occupied, no spawn of "
						+ bc.chara.shortname + " possible");
				}
			}
		}
		/*
		 * Spawn a new Monster from an ingame bestiary entry.
		 * To avoid spawning problems during combat
		 * only use this function when entering escape points and only to spawn in neighbouring
		 * fields
		 */
		public BattleCharacter spawnNewMonster(int monsterid, Point startpos, bool teamnpc, bool findaroundpoint = false) {
			NonPlayerCharacter npc = new NonPlayerCharacter();
			npc.monsterid = monsterid;
			npc.initMonster();
			BattleCharacter npcbc = new BattleCharacter(npc);
			npcbc.uniqueid = uniqueidcounter++;
			npcbc.teamnpc = teamnpc;
			setCharacterPosition(npcbc, startpos, findaroundpoint);
			MCPIF.LogDiceroll(String.Format("Added new Monster: {0} ({1}): LE {2}/{5} AE {3}/{6} MU {4}", npc.shortname, npc.monsterid,
				npc.attr("LE"), npc.attr("AE"), npc.attr("MU"), npc.attr("cLE"), npc.attr("cAE")), ConsoleLogType.general);
			chars.Add(npcbc);
			if (teamnpc) {
				npcai.addTeamMember(npcbc);
				pcai.addOpponent(npcbc);
			} else {
				pcai.addTeamMember(npcbc);
				npcai.addOpponent(npcbc);
			}
			npcbc.rollIni();
			return npcbc;
		}

		// THIS IS IT! This is the place where Iniative is rolled!
		public void rollInitiative() {
			round++;
			foreach (BattleCharacter bchar in chars) {
				// Effects expire and round state resets before any new monster spawns, so new
				// arrivals start with fresh state.
				bchar.chara.runEffectExpiration();
				if (bchar.NeedOccupationUpdate) {
					bchar.updateOccupation(board);
				}
				bchar.ResetForRoundStart();
			}

			if (MonsterSpawnQueue.Count > 0) {
				// Monsters whose startin round was missed (already passed) are never picked by
				// this match, only by the fallback below or by advanceIni.
				List<FightMonster> monstersSpawnNow = MonsterSpawnQueue.FindAll(item => item.startin == round);
				// force spawning the first monster the the spawnlist, if noone has been spawned and the list is not empty
				if (monstersSpawnNow.Count <= 0 && NumEnemiesAlive() <= 1 && round > 1) {
					monstersSpawnNow.Add(MonsterSpawnQueue[0]);
				}
				foreach (FightMonster fm in monstersSpawnNow) {
					// The monster is removed from the queue even if its spawn failed, so a failed
					// spawn is dropped rather than retried every round.
					SpawnFightMonsterSafe(fm, true);
					MonsterSpawnQueue.Remove(fm);
				}
				if (monstersSpawnNow.Count > 0 && OnSupplyEnemiesSpawned != null) {
					OnSupplyEnemiesSpawned();
				}
			}

			// Called with reroll, so every standing character gets a new ini and the old order is
			// fully replaced.
			resortIniQueue(true);
		}
		/* must be called after all characters for both sides have entered
		 * the combat to properly initialize their AIs
		 */
		public void initializeAI() {
			pcai.bs = this;
			npcai.bs = this;
			foreach (BattleCharacter bchar in chars) {
				AddBattleCharacterToAI(bchar);
			}
			pcai.initAI();
			npcai.initAI();
		}

		private void AddBattleCharacterToAI(BattleCharacter battleCharacter) {
			if (battleCharacter.isnpc) { // character is this team's opponent
				pcai.addOpponent(battleCharacter);
				npcai.addTeamMember(battleCharacter); //AI of NPC team controls this NPC
			} else {
				npcai.addOpponent(battleCharacter);
				pcai.addTeamMember(battleCharacter);
			}
		}

		private void logCombat(string txt) {
			MCPIF.LogDiceroll(txt, ConsoleLogType.general);
		}

		public class usedWeap {
			public Item itm;
			public PlayerCharacter pc;
			public usedWeap(Item _itm, PlayerCharacter _pc) {
				itm = _itm;
				pc = _pc;
			}
			public usedWeap() {
				itm = null;
				pc = null;
			}
		}

		public int InitiativeQueueCount { get {
				if (initiativequeue != null) {
					return initiativequeue.Count;
				} else {
					return 0;
				}
			} }

		public List<usedWeap> weaponsUsed = new List<usedWeap>();

		private void addUsedWeapon(PlayerCharacter pc) {
			if (pc.currentWeaponSkill != "waffenlos") {
				foreach (usedWeap uw in weaponsUsed) {
					if (uw.pc.shortname == pc.shortname && (uw.itm == pc.inventory["weapon"])) {
						return;
					}
				}
				weaponsUsed.Add(new usedWeap(pc.inventory["weapon"], pc));
			}
		}
		/*
		 * Attacker: Attack
		 * Target: Block/Evade?
		 */
		public void calculateAttack(BattleCharacter at, BattleCharacter pa, bool isMelee, bool isThrow = false) {
			at.chara.removeAggressionEffects();
			// Also clears friendly-attack effects when the target is on the attacker's own side or
			// carries bannbaladin.
			if (at.teamnpc == pa.teamnpc || pa.chara.getEffect("bannbaladin") > 0) {
				pa.chara.removeFriendlyAttackEffects();
			}
			int meleeModifier = isMelee ? pa.chara.attr("oppAT") : pa.chara.attr("oppFK"); //FK modifier
			Dice.SingleRoll atRes = at.chara.checkWeapon("AT", meleeModifier, true); //true, for vertical column check
			// Decided before the roll result is used: a block needs a block left, melee, and a
			// defender able to act. Ranged attacks check for a block separately below.
			catkDidBlock = (pa.blocksLeft > 0 && isMelee && pa.chara.canAct);
			if (isMelee) {
				at.meleeLeft--;
				// Each melee attack costs 3 BP, floored at 0; using the last melee attack ends the
				// BP. Ranged attacks always end it.
				if (at.meleeLeft > 0) {
					at.currBP -= 3;
					if (at.currBP < 0) {
						at.currBP = 0;
					}
				} else {
					at.currBP = 0;
				}
			} else { // only one BF per round for ranged...
				at.rangedLeft--;
				at.currBP = 0;
			}
			bool reducewear = true; // only PCs can suffer wear and tear...
			catkNoDamageReason = "";
			if (atRes.isSuccess) {
				if (isMelee) {
					if (!at.isnpc) {
						//this only works for fights with a single PC
						addUsedWeapon(at.chara as PlayerCharacter);
					}
					if (catkDidBlock) {// defender manages to defend
						bool bigreverse = false;
						meleeModifier = at.chara.attr("oppPA");
						Dice.SingleRoll paRes;
						// Big NPCs (size above 3) cannot be parried, only evaded, and on this path
						// no weapon ever breaks.
						if (!at.isnpc || at.npc.def.size <= 3) {
							pa.blocksLeft--;
							// A result better than plain success makes the defence harder by half
							// the defender's PA. Example: PA 13 gives 13 / -2 = -6 in integer
							// division.
							if (atRes.res != Dice.RollResult.success) {
								meleeModifier += pa.chara.attr("PA") / -2; // additional attempt means additional TP Wounds and -1PA
							}
							paRes = pa.chara.checkWeapon("PA", meleeModifier, true); //true, for vertical column check
						} else { // Attacker is Earth Elemental/Troll/Golem/Cylopean etc...
							logCombat(String.Format("Attacker {1} is Big, Defender {0} can only evade", pa.cname, at.cname));
							// this type of monster cannot be abused by blocking, target can't block
							// also, it can't be knockbacked by defending PCs so no attacker savings necessary
							bigreverse = true;
							pa.blocksLeft--;
							if (atRes.res != Dice.RollResult.success) {
								meleeModifier += pa.chara.evadeTarget / -2; // additional attempt means additional TP Wounds and -1PA
							}
							paRes = pa.chara.checkWeapon("evade", meleeModifier, true); //true, for vertical column check
						}
						catkResult = "";
						if (paRes.isSuccess) { // target made weapon attack and blocked attacker
							//calculate weapon break
							if (!bigreverse) {
								// Break rules: both critical, the attacker's weapon is checked; an
								// attack better than plain success checks the defender's weapon
								// first and only falls back to the attacker's if that one holds; a
								// defence better than plain success checks the attacker's.
								if (atRes.res == Dice.RollResult.criticalSuccess && paRes.res == Dice.RollResult.criticalSuccess) {
									at.weaponBreak(true);
								} else if (atRes.res != Dice.RollResult.success) { //Defender blocks an AT HIT
									if (pa.weaponBreak(true)) {
										// When the defender's weapon breaks, the hit goes through
										// and damage is dealt.
										catkResult = "blockHit";
										catkDamage = 1;
									} else {
										at.weaponBreak(true);
									}
								} else if (paRes.res != Dice.RollResult.success) {// attacker hits block crit (BF to attacker)
									at.weaponBreak(true);
								}
							} else { // in this case the blocker only evaded (critical failure attacker, PA-savings as well!)
								if (atRes.res == Dice.RollResult.criticalSuccess && paRes.res == Dice.RollResult.criticalSuccess) {
									catkResult = "miss";// BreakQuery found that checkcriticalsuccess+criticalsuccess is NO BF!
								} else if (atRes.res == Dice.RollResult.criticalSuccess) {
									catkResult = "hit";
									catkDamage = 1; // apply TP Damage from attacker hit to target
								} else {
									catkResult = "miss"; // no BF for this kind of monster in direct combat at all
								}
							}
							// An empty result means no break forced a hit, so this counts as a
							// plain block.
							if (catkResult == "") { // if the BF function didnt already decide
								catkResult = "block";
								catkDamage = 0; // no damage, no special handling (like eonenschwert)									
								catkNoDamageReason = "block";
								if (!pa.isnpc) {
									addUsedWeapon(pa.chara as PlayerCharacter);
								}
								// A critical block gives back the block it used.
								if (paRes.res == Dice.RollResult.criticalSuccess) {
									pa.blocksLeft++;
									logCombat(String.Format("Defender {0} block criticalsuccess, get another block", pa.cname));
								}
							}
						} else {// blocker blocked unsuccessfully
							catkResult = bigreverse ? "hit" : "blockHit";
							catkDamage = 1; // apply TP Damage from attacker hit to target
							if (paRes.isBadFail) {
								pa.applyCritFail(this); // defender criticalfailed, -1AT, -1PA
								queueNeedResort = true;
								catkResult = "blockHitBumbler";
							}
						}
					} else {// target used all his blocks this round
						logCombat(String.Format("Defender {0} no more blocks available", pa.cname));
						catkResult = "hit";
						catkDamage = 1;
					}

				} else {// Ranged Combat Hit
					bool blockavailable = (pa.blocksLeft > 0 && pa.chara.canAct);
					Dice.SingleRoll paRes = new Dice.SingleRoll();
					if (blockavailable) {
						if (atRes.res != Dice.RollResult.success) {
							meleeModifier += pa.chara.evadeTarget / -2; // After first check behind shiel, 
																		//hitting target gets harder after every rollover
						}
						paRes = pa.chara.checkWeapon("evade", meleeModifier, true); //true, for vertical column check
						pa.blocksLeft--; // defender used his one block
					}
					catkDamage = 1;
					// A critical ranged hit is only avoided by a critical evasion; a critical
					// evasion of any other hit saves the block.
					if (blockavailable && atRes.res == Dice.RollResult.criticalSuccess && paRes.res == atRes.res) {
						catkResult = "miss";
						catkDamage = 0;
						logCombat(String.Format("Target {0} ranged attack evaded CritHit with CritEvade", pa.cname));
					} else if (blockavailable && atRes.res == Dice.RollResult.criticalSuccess) {
						catkResult = "hit";
						logCombat(String.Format("Target {0} ranged attack CritHit can only be evaded with CritEvade, hit anyways", pa.cname));
					} else if (blockavailable && paRes.isSuccess) {
						catkResult = "miss";
						if (paRes.res == Dice.RollResult.criticalSuccess) {
							pa.blocksLeft++;
							logCombat(String.Format("Target {0} ranged attack evaded critically, block saved", pa.cname));
						} else {
							logCombat(String.Format("Target {0} ranged attack evaded", pa.cname));
						}
						catkDamage = 0;
					} else if (blockavailable) {
						catkResult = "hit";
						logCombat(String.Format("Target {0} ranged attack evasion failed", pa.cname));
					} else {
						catkResult = "hit";
						logCombat(String.Format("Target {0} ranged attack no evasions left", pa.cname));
					}
				}
			} else { // atRes is not success: ranged FK or successful block = Missed!
				// A missed melee attack causes no wear, while a missed ranged one still does.
				reducewear = !isMelee;
				catkResult = "miss";
				catkDamage = 0; // ranged attack - no damage
				catkNoDamageReason = "miss";
				if (atRes.isBadFail) {
					catkNoDamageReason = "atbumbler";
					at.applyCritFail(this);
				}
			}

			// general damage deal: ranged hit and melee hit when not blocked/evaded
			if (catkDamage == 1) {
				Dice damagedie;
				string reasonstub = "";
				int chancethreshold = 1;
				if (at.isnpc) {
					damagedie = at.npcCurrentDamage;
					if (isThrow) {
						at.npc.ammothrow--; // ranged attack - remove ammo!
					} else if (!isMelee) {
						at.npc.ammoshoot--; // ranged attack - remove ammo!
					}
					if (at.npc.def.damageEffect != "" && at.npc.def.damageEffectChance.roll() == 1) {
						reasonstub = at.npc.def.damageEffect;
						chancethreshold = at.npc.def.damageEffectThres;
					}
				} else {
					damagedie = at.pc.currentWeaponDamage;
					if (at.pc.inventory["weapon"] != null) {
						Item offhand = at.pc.inventory["weapon"];
						// The weapon must still have uses and a type set before its poison effect
						// applies.
						if (offhand.uses > 0 && offhand.varusestype != "") { // to catch bugs.
							reasonstub = "poison_" + offhand.varusestype;
						}
					}
				}
				int damage = damagedie.roll();
				string reason = "Attack from " + at.cname;
				// A critical success doubles the rolled damage before armour. Example: a roll of 7
				// becomes 14.
				if (atRes.res == Dice.RollResult.criticalSuccess) {
					damage *= 2; // double damage, did no one receive the memo about critsuccess?
					reason += ", double Damage for criticalsuccess";
				}

				bool canresist = false;
				bool isstonediscipline = false;
				// Targets immune to mundane damage only take hits from magical PC weapons or
				// demonic NPCs; any other hit counts as a miss.
				if (pa.isnpc && pa.npc.def.immuneMundane) {
					// if this creature is immune, check whether attacker is stonediscipline
					isstonediscipline = true;
					if (!at.isnpc) {
						Item weapon = at.pc.inventory["weapon"];
						if (weapon != null && weapon.isMagical) {
							canresist = true;
						}
					} else if (at.npc.def.npcclass == NPCType.demonic) {
						canresist = true;
					}
				}

				if (!isstonediscipline || canresist) {
					catkDamage = pa.chara.dealDamage(reason, damage, Damagetype.physical, false);
					if (catkDamage == 0) {
						catkNoDamageReason = "armor";
					}
				} else {
					catkDamage = 0;
					catkNoDamageReason = "immunetomundane";
					catkResult = "miss";
				}
				if (pa.grounded) {
					catkResult += "Die";
					if (pa.isnpc) { // award XP for defeated monster
						handleNPCDeath(pa);
					}
				}
				// only roll theavy damage poisons for a weapon kill, add only if still alive
				if (!pa.IsDead && catkDamage >= chancethreshold && reasonstub != "" && DurableEffect.repo.ContainsKey(reasonstub)) {
					pa.chara.addDurableEffect(reasonstub, false);
				}
			}
			// only reduce wear troll for player weapons after combat if PC didnt miss and it wasnt ranged
			if (!at.isnpc && at.pc.inventory["weapon"] != null && reducewear) {
				Item weap = at.pc.inventory["weapon"];
				if (weap.uses > 0) {
					weap.uses--;
				}
				if (weap.uses == 0) {
					weap.varusestype = "";
				}
			}
			catkSpecial = 0; // no stun, no ueberrennen
		}
		/* killemall
		 * Kill all characters of one side (NPCs by default) that are acting in this battlestate for testing purposes
		 */
		public void killemall(bool npc = true) {
			foreach (BattleCharacter bchar in chars) {
				// handleNPCDeath runs only on NPCs of a targeted side that are not dead yet, so
				// their XP is awarded once.
				if (bchar.isnpc & npc || (!bchar.isnpc && !npc))
					bchar.chara.dealDamage("killemall", 1000, Damagetype.mental, true);
				if (bchar.isnpc && npc && !bchar.IsDead) {
					handleNPCDeath(bchar);
				}
			}
		}
		public void calculateSpell(BattleCharacter at, BattleCharacter pa, string spellid, int spellSetting) {
			at.chara.removeAggressionEffects();
			MagicSkill magicSkill = null;
			if (at.isnpc) {
				// npcs, dont have a magicskill for every npc. So if we request a skill, check it off the main repo and use this as template
				magicSkill = GlobalSettings.magic.getClass(at.npc.def.mclass)[spellid];
				magicSkill.prepare(magicSkill.val, at.chara);
			} else {
				magicSkill = at.pc.magicskills[spellid];
				if (magicSkill.eff == null) // magicskills not known are not prepared automatically.
				{
					// this effect is influenced by character levels
					magicSkill.prepare(magicSkill.val, at.chara);
				}
			}
			magicSkill.setSpellSetting(spellSetting);

			bool immune = false;
			if (pa.chara.getEffect("immuneto" + spellid) > 0) {
				MCPIF.LogDiceroll(String.Format("Target {0} is immune to spell {1}", pa.chara.shortname, spellid), ConsoleLogType.magic);
				immune = true;
			}
			Dice.SkillRoll saRes = at.chara.checkSpell(magicSkill.skillname, magicSkill.getModifier(pa.chara), spellSetting, 0, immune);
			at.currBP = 0;
			if (saRes.isSuccess) {
				// our roll succeeds and we have to remove effects that might negatively affect us
				//if the spell is to be cast on a teammember
				if (at.teamnpc == pa.teamnpc || pa.chara.getEffect("bannbaladin") > 0) {
					// positive spells will be allowed despite an aggression effect
					if (!magicSkill.eff.isPositive) {
						pa.chara.removeFriendlyAttackEffects();
					}
				}
				magicSkill.exec(saRes, pa.chara, at.chara);
				if (magicSkill.eff.isPositive) { // buffs or cures
					catkResult = "receive";
				} else if (magicSkill.eff.isSpawn) {
					catkResult = "spawn";
					spawn = (magicSkill.eff as BaseMagicEffectSpawn).spawn;
					queueNeedResort = true;
				} else if (magicSkill.eff.targetDamage > 0) {
					catkResult = "hit";
				} else { // suffer debuffs
					catkResult = "suffer";
				}
				catkDamage = magicSkill.eff.targetDamage;

				// Death after a spell is judged by current LE below 5, not by the grounded flag
				// used for weapon attacks.
				if (pa.chara.attr("cLE") < 5) {
					catkResult = catkResult + "Die";
					if (pa.isnpc) { // award XP for defeated monster
						handleNPCDeath(pa);
					}
				}
			} else {
				catkResult = "miss";
				catkDamage = 0; // maybe spell didnt succeed or is immune. No damage in that case
			}
		}

		private void handleNPCDeath(BattleCharacter pa) {
			pa.IsDead = true;
			// IsDead is already set; a monster on the party side ends here with no XP and is left
			// in the lists.
			if (pcai.teamList.Contains(pa)) { //monster character came back in as summon/transform...
				return; // dont kill, no xp for this
			}

			NonPlayerCharacter npc = pa.npc;
			pa.grounded = true;
			int monsterxp = 1;
			// calc npc xp
			GlobalSettings.CharacterSettings chardet = GlobalSettings.charset;
			int baseap = npc.def.baseap;
			// XP scales with the monster level minus the party average, and is never below 1.
			// Example: baseap 10 with multiplier 1.5 gives 15.
			float lvlmult = chardet.getAPMultiplier(npc.level - avgPartyLevel);
			monsterxp = Mathf.Max(1, Mathf.RoundToInt(baseap * lvlmult));
			MCPIF.LogDiceroll(String.Format("Logging AP total for monster {1}: BaseAP {2} x Mult {3} = {0}", monsterxp, npc.shortname, baseap, lvlmult), ConsoleLogType.xplog);
			xp += monsterxp;

			// Only the party AI forgets the monster; the NPC AI still lists it, which
			// KillIncapacitatedEnemies relies on.
			pcai.opponentList.Remove(pa); // call aifunctions only when attackers participate in combat!
		}

		public void handleEscape(BattleCharacter pa) {
			pa.grounded = true;
			if (pa.isnpc) {
				handleNPCDeath(pa);
			} else {
				(pa.chara as PlayerCharacter).escaped = true;
			}
			pa.updateOccupation(board);
		}
		/*
		 * When a battlecharacter is dying, remove it from the initiative queue
		 * and flag is as dead
		 */
		public void handleDeadCharacter(BattleCharacter bchar) {
			UnityEngine.Debug.Log("Handling Death of Character " + bchar.chara.shortname);
			bchar.IsDead = true;
			// The queue holds chars indexes, so the character is looked up by index before it is
			// removed.
			int ini = chars.IndexOf(bchar);
			if (ini != -1) {
				int qpos = initiativequeue.IndexOf(ini);
				if (qpos != -1) {
					initiativequeue.RemoveAt(qpos);
				}
			}
			bchar.updateOccupation(board);
		}
		/* checks conditions for combat end, including asking parties about willingness to fight and lootability*/
		public bool battleOver() {
			int[] ec = new int[2];
			ec[0] = NumEnemiesAlive();
			ec[1] = NumPlayerCharactersAlive();
			if (ec[0] == 0) { // enemies no longer able to fight
				// On victory every NPC not yet dead is counted as killed, so incapacitated
				// monsters still give XP.
				KillIncapacitatedEnemies();
				result = BattleResult.victory;
			} else if (ec[1] == 0) { // party no longer able to fight
				result = BattleResult.fleeordie;
			}
			return (ec[0] == 0 || ec[1] == 0);
		}

		private int NumEnemiesAlive() {
			int count = 0;
			foreach (BattleCharacter bc in npcai.teamList) {
				if (!bc.grounded && bc.chara.canAct) {
					count++;
				}
			}
			return count;
		}
		private int NumPlayerCharactersAlive() {
			int count = 0;
			foreach (BattleCharacter bc in pcai.teamList) {
				if (!bc.grounded && bc.chara.canAct) {
					count++;
				}
			}
			return count;
		}
		/*
		 * Get actual Character out of the Initiative Character List staring with initiative 
		 */
		public BattleCharacter curChar { get {
				// Returns null on an empty queue; advanceIni and the inventory checks read it
				// without a check.
				if (initiativequeue.Count > 0) {
					return chars[initiativequeue[0]];
				}
				return null;
			} }
		/*
		 * Optionally Rolls Iniative for each character in "initiativQueue" and sorts it
		 */
		private void resortIniQueue(bool reroll) {
			// The flag is cleared first, so a resort requested while this runs is not lost, and
			// later calls know the order is current.
			queueNeedResort = false;
			int oldCurrent = -1;
			// Without a reroll, the character now acting is remembered; if it has no BP left it
			// would drop out of the rebuilt queue, so it is put back at the front further down.
			if (!reroll && initiativequeue.Count > 0) {
				oldCurrent = initiativequeue[0];
			}
			// Queue entries are indexes into chars, so chars must only be appended to, never
			// reordered or shrunk, while a queue exists.
			initiativequeue = new List<int>(chars.Count);
			for (int i = 0; i < chars.Count; i++) {
				// On a reroll everyone who is standing and can act gets in, whatever their BP;
				// otherwise only those with BP left this round.
				if (!chars[i].grounded && chars[i].chara.canAct && (chars[i].currBP > 0 || reroll)) {
					initiativequeue.Add(i);
					if (reroll) {
						chars[i].rollIni();
					}
				}
			}
			// Sorted in descending order: higher ini first, then higher initiativeBase, then
			// higher GE. A full tie keeps no fixed order, since List.Sort is not stable.
			initiativequeue.Sort(
				delegate (int p1, int p2) {
					int sortval = chars[p2].ini.CompareTo(chars[p1].ini);
					if (sortval == 0) {
						sortval = chars[p2].chara.initiativeBase.CompareTo(chars[p1].chara.initiativeBase);
					}
					if (sortval == 0) {
						sortval = chars[p2].chara.attr("GE").CompareTo(chars[p1].chara.attr("GE"));
					}
					return sortval;
				}
			);
			if (oldCurrent > -1 && !initiativequeue.Contains(oldCurrent)) {
				initiativequeue.Insert(0, oldCurrent);
			}
			if (!reroll) {
				string queuelog = "Resorted INI log:\n";
				for (int i = 0; i < initiativequeue.Count; i++) {
					queuelog += String.Format("{0} (Ini {1})\n", chars[initiativequeue[i]].chara.shortname, chars[initiativequeue[i]].ini);
				}
				MCPIF.LogDiceroll(queuelog, ConsoleLogType.general);
			}
		}

		public bool EnqueueCurrentAtEnd() {
			if (initiativequeue.Count > 1) {
				int currIndex = initiativequeue[0];
				int lastInQueueIndex = initiativequeue[initiativequeue.Count - 1];
				BattleCharacter curCharacter = chars[currIndex];
				if (!curCharacter.aicontrolled && curCharacter.AllowEnqueueAtEnd) {
					int lastInQueueIni = chars[lastInQueueIndex].ini;
					// Puts the character one below the last ini, so after resorting it acts last;
					// this is allowed once until reset.
					curCharacter.ini = (lastInQueueIni - 1);
					resortIniQueue(false);
					DumpIniQueue();
					curCharacter.AllowEnqueueAtEnd = false;
					return true;
				}
			}
			return false;
		}

		public void OnCurrentBattleCharacterMoved() {
			curChar.AllowEnqueueAtEnd = false;
		}

		private void DumpIniQueue() {
			StringBuilder sb = new StringBuilder();
			foreach (int index in initiativequeue) {
				BattleCharacter chara = chars[index];
				sb.Append(chara.chara.shortname + " (ini: " + chara.ini + "), ");
			}
			UnityEngine.Debug.Log("IniQueue: " + sb);
		}
		/*
		 * Advances the "round queue" for iniative combat
		 * removes the currently acting character out of the queue
		 * true when next simulateTurn is possible, false if combat over between all parties
		 * according to battleOver()
		 */
		public bool advanceIni() {
			bool forceCursorChange = false;
			bool rolled = false;
			// When no enemy stands but some wait to spawn, the first is brought in at once and a
			// new round starts.
			if (NumEnemiesAlive() == 0 && MonsterSpawnQueue.Count > 0) { // Fix for spawing monsters when there are none, but some delayed in the list
				UnityEngine.Debug.Log("All enemies have left, but some are still in spawn queue. Spawning this enemy now.");
				SpawnFightMonsterSafe(MonsterSpawnQueue[0]);
				MonsterSpawnQueue.RemoveAt(0);
				if (OnSupplyEnemiesSpawned != null) {
					OnSupplyEnemiesSpawned();
				}
				rollInitiative();
				return true;
			}
			if (queueNeedResort) {
				resortIniQueue(false);
				forceCursorChange = true;
			}
			string iniLog = "BS.advanceIni log\n";
			while (!rolled) {
				if (initiativequeue.Count > 0) {
					iniLog += "Removing " + chars[initiativequeue[0]].chara.shortname + " from queue\n";
					initiativequeue.RemoveAt(0);
					// Characters that can no longer act are skipped; an empty queue leads to one
					// reroll and then the loop ends.
					if (initiativequeue.Count > 0) { // must check again!
						BattleCharacter bchar = chars[initiativequeue[0]];
						iniLog += "Checking " + bchar.chara.shortname + " ";
						if (bchar.chara.canAct && !bchar.grounded) {
							iniLog += "canAct + !grounded, turn placed\n";
							break; // if character can still fight, it gets a turn this round!
						} else {
							iniLog += bchar.chara.canAct + " && " + (!bchar.grounded) + ", skipping\n";
						}
					}
				}
				forceCursorChange = true;
				if (initiativequeue.Count == 0) {
					if (!rolled) {
						iniLog += "Queue done, rerolling\n";
						rollInitiative();
						rolled = true; // as there people still able to fight and initiative was rolled, no rolls are possible
					} else { // endless !
						iniLog += " Initiative Queue empty and already rolled\n";
						break;
					}
				}
			}
			UnityEngine.Debug.Log(iniLog);
			// phobias
			// undead, ghostly, demonic
			if (!curChar.isnpc && curChar.pc.canAct && MCPIF.cp.diff.NecroChecks) { // skip character of the NPCs
				int numUndead = CountMonstersOfClass(NPCType.undead) + CountMonstersOfClass(NPCType.ghostly);
				if (numUndead > 0) {
					// Necrophobia: a successful TA check freezes the character, and the modifier
					// grows by one for every two undead or ghostly monsters beyond the first. A
					// failed MU check against demons does the same. Each freeze passes the turn by
					// calling this method again.
					Dice.SingleRoll undeadtaroll = curChar.pc.checkAttribute("TA", Mathf.FloorToInt((numUndead - 1) / 2.0f));
					if (undeadtaroll.isSuccess) {
						curChar.visualMessages.Add("battletext_tafreeze");
						MCPIF.LogDiceroll(curChar.pc.shortname + " Necrophobia Freeze", ConsoleLogType.effect);
						advanceIni();
						return true;
					}
				}
				int numDemons = CountMonstersOfClass(NPCType.demonic);
				if (numDemons > 0) {
					Dice.SingleRoll demonmuroll = curChar.pc.checkAttribute("MU", -Mathf.FloorToInt((numDemons - 1) / 2.0f));
					if (!demonmuroll.isSuccess) {
						curChar.visualMessages.Add("battletext_tafreeze");
						MCPIF.LogDiceroll(curChar.pc.shortname + " Demon Freeze", ConsoleLogType.effect);
						advanceIni();
						return true;
					}
				}
			}

			return forceCursorChange;
		}
		// count alive monstres in combat of a certain class
		private int CountMonstersOfClass(NPCType which) {
			int monsterFound = 0;
			foreach (BattleCharacter bchar in chars) {
				if (bchar.isnpc && !bchar.grounded) {
					if (bchar.npc.MonsterClass == which) {
						monsterFound++;
					}
				}
			}
			return monsterFound;
		}
		// returns "" if everything is ok, else an error explaning back the problem
		public string checkInventoryMove(PlayerCharacter pc, string oldpos, string newpos) {
			if (oldpos == "inventory" && newpos == "inventory") {
				return "";
			}
			BattleCharacter bc = curChar;
			if (bc.chara != pc) {
				return "battletext_onlyequiponturn";
			}
			// Changing weapon or shield, or using an item, costs 2 BP and needs the character's
			// own turn; moves inside the inventory cost nothing.
			if (bc.currBP < 2) {
				return "battletext_notenoughbp";
			}
			if ((oldpos != "weapon" && newpos != "weapon" && oldpos != "shield" && newpos != "shield")) {
				return "battletext_onlychangeweapon";
			}
			bc.currBP -= 2;
			return "";
		}
		public string checkInventoryUse(PlayerCharacter pc) {
			BattleCharacter bc = curChar;
			if (bc.chara != pc) {
				return "battletext_onlyequiponturn";
			}
			if (bc.currBP < 2) {
				return "battletext_notenoughbp";
			}
			bc.currBP -= 2;
			return "";
		}
		public BattleCharacter getByPosition(Tile tx) {
			foreach (BattleCharacter bc in chars) {
				// Matches by hash code and ignores grounded characters, so a downed body never
				// blocks the lookup.
				if ((bc.position.GetHashCode() == tx.LocationStraight.GetHashCode()) && !bc.grounded) {
					return bc;
				}
			}
			return null;
		}
		/*
		 * to calculate the distance between any two tiles
		 * used as move cost function for the path finder
		 */
		public int adjacentDistance(Tile t1, Tile t2) {
			return Mathf.Abs(t1.X - t2.X) + Mathf.Abs(t1.Y - t2.Y);
		}
		/*
		 * to calculate the distance between the tile and the current characters position
		 * used as estimate function for the path finder
		 */
		public int estimate(Tile t1) {
			Point pt = curChar.position;
			return Mathf.Abs(t1.X - pt.X) + Mathf.Abs(t1.Y - pt.Y);
		}
		/*
		 * calculate way from current position to target by start and target points
		 */
		public Path<Tile> calculatePath(Point start, Point target) {
			Tile tstart = board[start];
			Tile ttarget = board[target];
			return PathFinder.FindPath(tstart, ttarget, adjacentDistance, estimate);
		}
		/*
		 * award player xp
		 */
		public void awardxp(string battlename, int extraxp) {
			if (result == BattleResult.victory) {
				MCPIF.cp.ap.awardXP("Battle " + battlename + " won", xp + extraxp, true, true);
			}
		}
		// to test whether a point is on a circuit
		public int calculateDistance(Point viewer, Point target) {
			float difx = viewer.X - target.X;
			float dify = viewer.Y - target.Y;
			// euclidean distance
			return Mathf.CeilToInt(Mathf.Sqrt(difx * difx + dify * dify));
		}
		/*
		 * calculate line of sight from viewer to target (Bresenham line algorithm)
		 * stops at the first impassable field, which is still marked as visible
		 * level of visibility is determined in the calling functions
		 * NOTE: this returns the CROSSED tiles, not the storage tiles
		 */
		public Path<Tile> calculateLOS(Point viewer, Point target) {
			// Stops at the first tile off the board or not passable; that blocking tile is still
			// added, and the target tile is always added when reached. The viewer's own tile
			// starts the path.
			Path<Tile> los = new Path<Tile>(board[viewer]);
			int difx, dify, psx, psy, x, y, sx, sy, cycle, pdx, pdy, es, el;
			Point curpos;
			difx = target.X - viewer.X;
			dify = target.Y - viewer.Y;
			sx = (int)Mathf.Sign(difx);
			sy = (int)Mathf.Sign(dify);
			if (difx < 0) {
				difx = -difx;
			}
			if (dify < 0) {
				dify = -dify;
			}
			// The axis with the larger difference is the long one, and each cycle moves one tile
			// along it; a tie counts as vertical. Diagonal steps move on both axes at once.
			if (difx > dify) {
				pdx = sx;
				pdy = 0;
				psx = sx;
				psy = sy;
				es = dify;
				el = difx;
			} else {
				pdx = 0;
				pdy = sy;
				psx = sx;
				psy = sy;
				es = difx;
				el = dify;
			}
			x = viewer.X;
			y = viewer.Y;
			// The error term starts at half the long axis so each diagonal step is taken near the
			// middle of its run. Example: viewer (0,0), target (4,1): el=4, es=1, err starts at 2
			// and goes 1, 0, -1; the third step is diagonal, giving (1,0) (2,0) (3,1) (4,1).
			int err = el / 2; //last step to viewer
			// The loop runs exactly el steps, so when the board ends early it returns a shorter
			// path and never reaches the target.
			for (cycle = 0; cycle < el; cycle++) {
				//go down the test path line
				err -= es;
				if (err < 0) {
					err += el;
					x += psx;
					y += psy;
				} else {
					x += pdx;
					y += pdy;
				}
				curpos = new Point(x, y);
				// if we go with coordinates outside of our battle board, STOP
				if (!board.ContainsKey(curpos))
					return los;
				// or if we reach the target
				if (curpos.X == target.X && curpos.Y == target.Y) {
					//target field always visible
					los = los.AddStep(board[curpos], 1);
				} else if (board[curpos].Passable) { //continue path if field is not occupied
					los = los.AddStep(board[curpos], 1);
				} else { // stop path otherwiese
							// mark stoppint field as las visible field, has to be yellow (atleast)
					los = los.AddStep(board[curpos], 1);
					return los;
				}
			}
			return los;
		}
		public void postBattleHandling() {
			Dice wearroll = GlobalSettings.battle.wearRoll;
			int wearthreshold = GlobalSettings.battle.wearThreshold;
			foreach(usedWeap uw in weaponsUsed) {
				int roll = wearroll.roll();
				// Only weapons with BF 2 or more can wear, and each listed weapon is rolled once
				// per battle however often it was used.
				if (uw.itm.BF >= 2 && roll <= wearthreshold) {
					uw.itm.BF++;
					MCPIF.LogDiceroll(String.Format("Wear on Weapon {0} of {1} (Roll {2} <= Thres {3}), BF now {4}", uw.itm.name, uw.pc.shortname, roll, wearthreshold, uw.itm.BF), ConsoleLogType.general);
				}
			}
		}

		public void KillIncapacitatedEnemies() {
			foreach (BattleCharacter bc in npcai.teamList) {
				if (!bc.IsDead) {
					MCPIF.LogDiceroll(String.Format("NPC {0} {1} was only incapacitated, 'killing' for XP", bc.chara.shortname, bc.uniqueid), ConsoleLogType.general);
					handleNPCDeath(bc);
				}
			}
		}
		public event System.Action OnWeaponBroken;
		public event System.Action OnSupplyEnemiesSpawned;

		private void OnWeaponBrokenCallback() {
			if (OnWeaponBroken != null) {
				OnWeaponBroken();
			}
		}
	}
}
