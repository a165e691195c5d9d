using System;
using System.Collections;
using System.Collections.Generic;
using Jurassic;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	[Serializable]
	public class BattleAI {

		[XmlIgnore]
		public List<BattleCharacter> opponentList;
		[XmlIgnore]
		public List<BattleCharacter> teamList;
		public List<int> lastTarget;
		[XmlIgnore]
		public BattleState bs;

		private string thinklog = "";

		public event WeaponChangedDelegate OnWeaponChanged;

		public bool UseMagic
		{ 
			get; 
			set; 
		} 		

		private struct targetDist {
			public Point tgt;
			public int dist;
			public int targetid;

			public targetDist(Point pt, int d, int tid) {
				tgt = pt;
				dist = d;
				targetid = tid;
			}
		}

		// A List of targets that are excluded for ranged or magic melthods i.e. because theyar in melee
		List<int> excludedRangedTarget = new List<int>();

		// A List of units that are too scary, i.e. have horriphobus effect
		List<int> horrorList = new List<int>();

		// List of viable targets this round
		List<BattleCharacter> viableTargetList;



		/// <summary>
		/// Creates the instance and adds lists
		/// </summary>
		public BattleAI() {
			opponentList = new List<BattleCharacter>();
			teamList = new List<BattleCharacter>();
			lastTarget = new List<int>();
			UseMagic = true;
		}


		/// <summary>
		/// fills the lastTarget-Array with default values (-1) for nontargets
		/// </summary>
		public void initAI() {
			lastTarget.Clear();
			// lastTarget needs one entry per team member, matched by index; -1 marks no target.
			for (int ut = 0; ut < teamList.Count; ut++) {
				lastTarget.Add(-1);
			}
		}

		/// <summary>
		/// Registers a team for battle
		/// </summary>
		/// <param name="bc">a BattleCharacter-Object representing the character</param>
		public void addTeamMember(BattleCharacter bc) {
			if (!teamList.Contains(bc)) {
				teamList.Add(bc);
				// A slot is added with each member so lastTarget stays aligned with teamList.
				lastTarget.Add(-1);
			}
		}

		/// <summary>
		/// Registers an opponent for battle
		/// </summary>
		/// <param name="bc">a BattleCharacter-Object representing the character</param>
		public void addOpponent(BattleCharacter bc) {
			if (!opponentList.Contains(bc)) {
				opponentList.Add(bc);
			}
		}

		/// <summary>
		/// a log utility
		/// </summary>
		/// <param name="txt">Text to be added to the log</param>
		/// <param name="purge">if true, the log is written to the debug log</param>
		private void thinkLog(string txt, bool purge = false) {
			thinklog = thinklog + txt + "\n";
			if (purge) {
				Debug.Log("AILog: " + thinklog);
				thinklog = "";
			}
		}

		/// <summary>
		/// sorts a target-dist list by ascending distance
		/// </summary>
		/// <param name="targets">the list to be sorted (targetDist struct from this class)</param>
		private void sortTarget(List<targetDist> targets) {
			targets.Sort(delegate(targetDist a, targetDist b) {
				return a.dist.CompareTo(b.dist);
			}
			);
		}

		/// <summary>
		/// Find adjacent positions
		/// </summary>
		/// <returns>A list of targetDist-elements representing adjacent positions
		/// to be attacked on the given target</returns>
		/// <param name="oppid">The numeric id of the opponent, indexed into oppponentlist</param>
		private List<targetDist> findAttackPositions(int oppid) {
			List<targetDist> poslist = new List<targetDist>();
			BattleCharacter opp = viableTargetList[oppid];

			// ut takes -1 and +1 only, giving the four orthogonal neighbours; diagonals are never
			// used as attack positions.
			for (int ut = -1; ut <= 1; ut+= 2) {
				Point f = new Point(opp.position.X + ut, opp.position.Y);
				if (bs.board.ContainsKey(f)) {
					if (bs.board[f].Passable) {
						// add value to take it into account
						poslist.Add(new targetDist(f, 9999, oppid));
					}
				}
				f = new Point(opp.position.X, opp.position.Y + ut);
				if (bs.board.ContainsKey(f)) {
					if (bs.board[f].Passable) {
						// add value to take it into account
						poslist.Add(new targetDist(f, 9999, oppid));
					}
				}
			}
			return poslist;
		}

		/// <summary>
		/// Finds the distance between at most two positions
		/// </summary>
		/// <returns>distance between tiles, 9999 if no path exists</returns>
		/// <param name="posfrom">start tile</param>
		/// <param name="pos">position to be reached</param>
		private int findSingleDistance(Point posfrom, Point pos) {
			Path<Tile> p = bs.calculatePath(posfrom, pos);
			if (p != null) {
				return p.TotalCost;
			}
			return 9999;
		}

		/// <summary>
		/// Finds the distance between tiles calculating possible path between
		/// </summary>
		/// <returns>changes values in struct to contain the distance, or max distance if
		/// position is unreachable</returns>
		/// <param name="targets">The ist to be updated, i.e 'list' of fields to be calculated with distances</param>
		/// <param name="pos">position to start walking from</param>
		private void findDistances(ref List<targetDist> targets, Point pos) {
			int ut = 0;
			// The index only advances when an entry is kept, because RemoveAt shifts the rest
			// down; unreachable tiles leave the list.
			while (ut < targets.Count) {
				targetDist atg = targets[ut];

				string deblog = "Calculating cost to destination " + atg.tgt + " ";
				if (pos.Equals(atg.tgt)) {
					deblog += "cost is 0, standing on top of it";
					atg.dist = 0;
					targets[ut] = atg;
					ut++;
				} else {
					Path<Tile> p = bs.calculatePath(pos, atg.tgt);
					if (p != null) {
						deblog += "cost is " + p.TotalCost;
						atg.dist = p.TotalCost;
						targets[ut] = atg;
						ut++;
					} else {
						deblog += "unreachable";
						targets.RemoveAt(ut);
					}
				}
				thinkLog(deblog, false);
			}
		}

		/// <summary>
		/// Executes an attack against the character 'who' at a given char-position
		/// in the given battleController
		/// </summary>
		/// <param name="who">the attacking battlecharacter object</param>
		/// <param name="bc">the battlecontroller which coordinates combat</param>
		private void executeAttack(BattleCharacter who, IBattleController bc) {
			int charid = teamList.IndexOf(who);
			// lastTarget holds an index into viableTargetList, not into opponentList, so this
			// lookup only matches the choice made by chooseAdjacentTarget or chooseLOSTarget in
			// the same think call.
			BattleCharacter opp = viableTargetList[lastTarget[charid]];
			string deblog = "Target " + opp.cname + " is in range";
			if (who.currBP >= 3) {
				deblog += ", got enough BP, attacking --- done";
				bc.execAttackCharacterAt(opp);
			} else {
				deblog += ", not enough BP, waiting --- done";
				bc.execWait();
			}
			thinkLog(deblog, true);
		}

		private targetDist findClosestExit(BattleCharacter who) {
			List<targetDist> escd = new List<targetDist>();
			foreach (var esc in bs.escape) {
				escd.Add(new targetDist(esc, 9999, -1));
			}

			if (escd.Count > 0) {
				findDistances(ref escd, who.position);
			}
			if (escd.Count > 0) {
				sortTarget(escd);
				return escd[0];
			}
			// A (-1,-1) tile with dist 9999 means no reachable exit, which handleEscape treats as
			// "must fight".
			return new targetDist(new Point(-1, -1), 9999, -1);
		}

		public bool handleEscape(BattleCharacter who, IBattleController bc) {
			targetDist e = findClosestExit(who);
			// If the exit is within current BP the move is made with the flag set to true,
			// otherwise the character only walks toward it.
			if (e.dist <= who.currBP) {
				thinkLog("Escaping right away at " + e.tgt, true);
				bc.execMoveCharacterTo(bs.board[e.tgt], true);
				// Returning false ends the turn after the move, so no attack follows.
				return false;
			}
			if (e.dist < 9999) {
				thinkLog("Escaping towards " + e.tgt, true);
				bc.execMoveCharacterTo(bs.board[e.tgt], false);
				return false;
			}
			thinkLog("No route to escape, need to fight", false);
			return true;
		}

		private bool checkGrounded(int charid, BattleCharacter who, IBattleController bc) {
			if (who.grounded) {
				// The grounded character is removed from teamList and lastTarget at the same
				// index, keeping both lists aligned.
				teamList.RemoveAt(charid);
				lastTarget.RemoveAt(charid);
				thinkLog("current character is dead, doing bcwait", true);
				bc.execWait();
				return false;
			}
			if (!who.chara.canAct) {
				thinkLog("cant act right now, going on", true);
				bc.execWait();
				return false;
			}
			thinkLog("Grounded check passed", false);
			return true;
		}

		private bool checkCanDoSomething(int charid, BattleCharacter who, IBattleController bc) {
			// A single BP cannot pay for any action here; attacks need at least 3.
			if (who.currBP <= 1) {
				thinkLog("Too few BP to do anything useful, waiting for next turn --- done", true);
				bc.execWait();
				return false;					
			}
			if (!who.chara.canAct) {
				thinkLog("Cant act because of a state, skipping", true);
				bc.execWait();
				return false;
			}
			thinkLog("CanDoSomething check passed", false);
			return true;
		}

		/// <summary>
		/// Checks to see whether the character should escape
		/// </summary>
		/// <returns>true if a attack action should follow, false if the character left the battlefield</returns>
		/// <param name="charid">the index within the teamList</param>
		/// <param name="who">the current BattleCharacter</param>
		/// <param name="bc">The BattleController</param>
		private bool checkEscaping(int charid, BattleCharacter who, IBattleController bc) {
			// Only NPCs flee on low cLE; the threshold is escapeat from their definition.
			if (who.isnpc && who.chara.attr("cLE", false) <= ((who.chara as NonPlayerCharacter).def.escapeat)) {
				thinkLog("Escaping because of low cLE: " + who.chara.attr("cLE", false) + " <= " + ((who.chara as NonPlayerCharacter).def.escapeat), false);
				return handleEscape(who, bc);
			}
			if (who.chara.getEffect("horriphobus") >= MagicEffect.Horriphobus.FleeThreshold) {
				thinkLog("Escaping because of horriphobus", false);
				return handleEscape(who, bc);
			}
			thinkLog("Escaping check passed", false);
			return true;
		}

		/// <summary>
		/// Checks whether the last target is still viable and tries to walk towards it if not adjacent
		/// </summary>
		/// <returns>true if that should chose a (new) target, false if it already attacked (or waited)</returns>
		/// <param name="charid">Charid.</param>
		/// <param name="who">Who.</param>
		/// <param name="bc">Bc.</param>
		private bool checkLastTarget(int charid, BattleCharacter who, IBattleController bc) {
			if (lastTarget[charid] != -1) {
				// This reads opponentList, while lastTarget is filled with indices into
				// viableTargetList; under bannbaladin the two lists differ and the index can name
				// another character.
				BattleCharacter opp = opponentList[lastTarget[charid]];
				thinkLog("Got lastTarget " + opp.cname + ", current position " + opp.position, false);
				if (opp.grounded) {
					lastTarget[charid] = -1;
					thinkLog("lastTarget " + opp.cname + " is dead, looking for another", false);
				} else {

					if (who.canAttack(opp, cAttackType.melee)) {
						executeAttack(who, bc);
						return false;
					} else {
						thinkLog("out of range, walking to it", false);
						List<targetDist> posl = new List<targetDist>();
						// findAttackPositions indexes viableTargetList with this id, which must
						// still be set from an earlier think call.
						posl.AddRange(findAttackPositions(lastTarget[charid]));
						if (posl.Count > 0) {
							findDistances(ref posl, who.position);
						}
						if (posl.Count > 0) {
							sortTarget(posl);
							targetDist pos = posl[0];
							bc.execMoveCharacterTo(bs.board[pos.tgt], false);
							thinkLog("found " + posl.Count.ToString() + " valid attack positions, closest at " + pos.dist.ToString() + " (" + pos.tgt.ToString() + "), moving --- done", true);
							return false;
						} else {
							thinkLog("No attack positions, looking for another target", false);
							lastTarget[charid] = -1;
						}
					}
				}
			}
			return true;
		}

		private void selectTarget(int charid, BattleCharacter who, IBattleController bc, List<int> targets) {
			// The first matching target in list order is taken, which is the lowest index among
			// adjacent foes, not the weakest or closest.
			lastTarget[charid] = targets[0];
		}

		/// <summary>
		/// Tries to find a target in the viable target list that can be attacked from the current position
		/// </summary>
		/// <returns>true if a target was found</returns>
		/// <param name="charid">charid in the teamlist array</param>
		/// <param name="who">BattleCharacter</param>
		/// <param name="bc">BattleController</param>
		private bool chooseAdjacentTarget(int charid, BattleCharacter who, IBattleController bc) {
			List<int> opps = new List<int>();

			// find the closest opponent
			for (int ut = 0; ut < viableTargetList.Count; ut++) {
				var opp = viableTargetList[ut];
				if (!opp.grounded && opp.chara.attr("oppIgnoreTarget", false) <= 0 && !horrorList.Contains(opp.uniqueid) && who.canAttack(opp, cAttackType.melee)) {
					opps.Add(ut);
				}
			}

			if (opps.Count == 0) {
				return false;
			}

			selectTarget(charid, who, bc, opps);
			return true;
		}

		/// <summary>
		/// Selects the best target and walks towards it untill it is in range
		/// </summary>
		/// <param name="charid">identifier of the character</param>
		/// <param name="who">The battle character</param>
		/// <param name="bc">The battle controller</param>
		private void chooseAndApproachMeleeTarget(int charid, BattleCharacter who, IBattleController bc) {
			// find the closest opponent by finding the closest attack position
			thinkLog("Trying to choose and approach a melee target", false);
			List<targetDist> posl = new List<targetDist>();
			for (int ut = 0; ut < viableTargetList.Count; ut++) {
				var opp = viableTargetList[ut];
				if (!opp.grounded && opp.chara.attr("oppIgnoreTarget", false) <= 0 
					&& opp.uniqueid != who.uniqueid && !horrorList.Contains(opp.uniqueid)) {
					posl.AddRange(findAttackPositions(ut));
				}
			}
			// If posl is empty, findDistances does nothing and the else branch waits.
			findDistances(ref posl, who.position);
			if (posl.Count > 0) {
				sortTarget(posl);
				targetDist pos = posl[0];
				bc.execMoveCharacterTo(bs.board[pos.tgt], false);
				// The target is cleared after moving, so the next turn chooses again instead of
				// following a stale index.
				lastTarget[charid] = -1;
				thinkLog("found " + posl.Count.ToString() + " valid attack positions, closest at " + pos.tgt.ToString() 
					+ " (dist: " + pos.dist.ToString() + "), moving --- done", true);
			} else {
				thinkLog("No attack positions, waiting --- done", true);
				bc.execWait();
			}
		}

		/// <summary>
		/// Finds all viable targets given a position and a BattleCharacter, counting in spezial things
		/// like being exempt from ranged combat, spell combat or spell effect
		/// </summary>
		/// <returns>The number of viable targets</returns>
		/// <param name="pos">Position.</param>
		/// <param name="who">Who.</param>
		private int countLOSTargets(Point pos, BattleCharacter who) {
			ActionChoice chosenaction = who.chosenaction;
			int retval = 0;
			for (int ut = 0; ut < viableTargetList.Count; ut++) {
				var opp = viableTargetList[ut];
				if (!opp.grounded && opp.uniqueid != who.uniqueid
					&& !horrorList.Contains(opp.uniqueid) && opp.chara.attr("oppIgnoreTarget", false) <= 0) {
					Path<Tile> ds = bs.calculateLOS(pos, opp.position);
					// LOS counts only if the traced line ends exactly on the target tile; a
					// shorter path means it was blocked.
					if (ds.LastStep.LocationStraight.X == opp.position.X
						&& ds.LastStep.LocationStraight.Y == opp.position.Y) {
						// Magic may target an adjacent enemy, but ranged needs an LOS cost above
						// 1, so a neighbour is skipped for shooting and left to melee.
						if (chosenaction == ActionChoice.magic || ds.TotalCost > 1) {
							retval++;
						}
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Chooses a target with line of sight (LoS) from the current position
		/// </summary>
		/// <returns><c>true</c>, if LoS target was chosen, <c>false</c> otherwise.</returns>
		/// <param name="charid">Charid.</param>
		/// <param name="who">The current BattleCharacter.</param>
		/// <param name="bc">The current IBattleContoller</param>
		private bool chooseLOSTarget(int charid, BattleCharacter who, IBattleController bc) {
			thinkLog("  chooseLOSTarget: got "+viableTargetList.Count + " viable Targets", false);
			List<targetDist> tgts = new List<targetDist>();
			for (int ut = 0; ut < viableTargetList.Count; ut++) {
				var opp = viableTargetList[ut];
				if (opp.grounded) {
					thinkLog("  chooseLOSTarget: "+opp.chara.shortname+" not viable, grounded", false);
					continue;
				}
				if (opp.uniqueid == who.uniqueid) {
					continue;
				}
				if (excludedRangedTarget.Contains(opp.uniqueid)) {
					thinkLog("  chooseLOSTarget: "+opp.cname+" not viable, in excluedRangedTarget list", false);
					continue;
				}
				if (opp.chara.attr("oppIgnoreTarget", false) > 0) {
					thinkLog("  chooseLOSTarget: "+opp.cname+" not viable, has ignoreTarget", false);
					continue;
				}
				if (horrorList.Contains(opp.uniqueid)) {
					thinkLog("  chooseLOSTarget: "+opp.cname+" not viable, in horrorList", false);
					continue;
				}
				Path<Tile> ds = bs.calculateLOS(who.position, opp.position);
				if (ds.LastStep.LocationStraight.X == opp.position.X
					&& ds.LastStep.LocationStraight.Y == opp.position.Y) {
					if (who.chosenaction == ActionChoice.magic || ds.TotalCost > 1) {
						// do not use attack positions. Doing so would make melee intentions unusefull, as
						// melee should search for attack positions anyway
						targetDist td = new targetDist(opp.position, ds.TotalCost, ut);
						tgts.Add(td);
					}
				}
			}
			if (tgts.Count > 0) {
				// sort by distance
				sortTarget(tgts);
				thinkLog("Found " + tgts.Count + " Enemies with line of sight", false);
				for (int ut = 0; ut < 10; ut++) {
					if (ut >= tgts.Count) {
						break;
					}
					thinkLog(string.Format("Top {0}: Pos{1} / Dist{2} / Targetid{3}: {4}", ut + 1, tgts[ut].tgt, tgts[ut].dist, tgts[ut].targetid, viableTargetList[tgts[ut].targetid]), false);
				}
				// The closest visible target by LOS cost is stored as a viableTargetList index.
				lastTarget[charid] = tgts[0].targetid;
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Chooses an LOS attack position and moves towards is considering the maximum walking distance
		/// </summary>
		/// <returns><c>true</c>, if LOS attack resulted in a move towards a position
		/// that provides LoS <c>false</c> if no movement was possible.</returns>
		/// <param name="charid">ID of the character, indexed to the teamlist</param>
		/// <param name="who">the BattleCharacter</param>
		/// <param name="bc">the BattleController</param>
		private bool chooseAndApproachLOSAttackPosition(int charid, BattleCharacter who, IBattleController bc) {
			thinkLog("trying to Approach for LOS-Attack, origin "+who.position, false);
			// these are the intial value ... for walking-distance checks
			// we have out guys current cAB ...
			int maxdist = who.currBP - 3;
			// ... and 21 squares infront, left, right + after a 90° angle
			// perfect vectors, must be checked for: holes on them
			int maxLOSResults = 51;
			// Viable positions as dictionary: pair<position, targetDist>
			Dictionary<Point, targetDist> foundPositions = new Dictionary<Point, targetDist>(26);

			// With 3 BP or fewer nothing is left for an attack after moving, so the LOS approach
			// is skipped.
			if (maxdist <= 0) {
				thinkLog(string.Format("Maximum Distance for approach is {0} (BP left {1}), no LOS-approaching", maxdist, who.currBP), false);
				return false;
			}
			thinkLog(string.Format("Maximum Distance for approach is {0}", maxdist), false);

			// The start tile is seeded so it is never queued again; it is removed before choosing,
			// so the character never "moves" to where it stands.
			foundPositions.Add (who.position, new targetDist (who.position, 0, -999));

			Queue<Tile> posToProcess = new Queue<Tile> ();
			foreach (Tile ntl in bs.board [who.position].Neighbours) {
				if (ntl.Passable) {
					posToProcess.Enqueue(ntl);
				}
			}
			// The search stops after maxLOSResults entries, counting unreachable tiles and the
			// start tile, which bounds the number of path and LOS calculations per turn.
			while (foundPositions.Count < maxLOSResults && posToProcess.Count > 0) {
				Tile pos = posToProcess.Dequeue();
				string deblog = "Checking position " + pos.LocationStraight;
				int dist = findSingleDistance(who.position, pos.LocationStraight);
				if (!foundPositions.ContainsKey(pos.LocationStraight)) {
					if (dist < 9999) {
						// The third field stores the count of targets visible from this tile, not
						// a target index; the sort below relies on that.
						targetDist td = new targetDist(pos.LocationStraight, dist, countLOSTargets(pos.LocationStraight, who));
						foundPositions.Add(pos.LocationStraight, td);
						deblog += " viable, distance " + dist + ", count " + td.targetid;
					} else {
						deblog += " NOT viable, distance " + dist + ", already in " + foundPositions.ContainsKey(pos.LocationStraight);
						foundPositions.Add(pos.LocationStraight, new targetDist(pos.LocationStraight, dist, 0));
					}
				}

				thinkLog(deblog, false);
				// The search expands two tiles past maxdist, so tiles slightly out of reach are
				// still scored; the sort then pushes them behind reachable ones.
				if (dist <= maxdist + 2) {
					// Searching for an optimal position, walking distance is less important now, as long 
					// as it is not too far
					foreach (Tile ntl in pos.Neighbours) {
						if (!posToProcess.Contains(ntl) && !foundPositions.ContainsKey(ntl.LocationStraight) && ntl.Passable) {
							posToProcess.Enqueue(ntl);
						}
					} 
				}
			}
			foundPositions.Remove(who.position);
			List<Point> remPt = new List<Point>();
			foreach (var pt in foundPositions.Keys) {
				// A position is dropped when it cannot be reached (dist 9999) or sees no target;
				// here targetid holds the number of visible targets, not a list index.
				if (foundPositions[pt].dist == 9999 || foundPositions[pt].targetid == 0) {
					remPt.Add(pt);
				}
			}
			foreach (var pt in remPt) {			
				foundPositions.Remove(pt);
			}
			if (foundPositions.Count == 0) {
				thinkLog("did NOT find any viable fields to approach to, cancelling LOS-approach", false);
				return false;
			} else {
				thinkLog("found " + foundPositions.Count + " viable fields", false);
				List<targetDist> tgtl = new List<targetDist>();
				tgtl.AddRange(foundPositions.Values);
				// Positions beyond maxdist sink to the end; among the rest, more visible targets
				// win, and on a tie the shorter walk wins. With maxdist 5, a tile at dist 4 seeing
				// 2 targets beats one at dist 2 seeing 1, and both beat one at dist 7.
				tgtl.Sort(delegate(targetDist a, targetDist b) {
					if (a.dist > maxdist && b.dist <= maxdist) {
						return 1;
					}
					if (b.dist > maxdist && a.dist <= maxdist) {
						return -1;
					}
					if (a.targetid == b.targetid) {
						return a.dist.CompareTo(b.dist);
					}
					return b.targetid.CompareTo(a.targetid);
				});
				for (int ut = 0; ut < 10; ut++) {
					if (ut >= tgtl.Count) {
						break;
					}
					thinkLog(string.Format("Top {0}: Pos{1} / Dist {2} / Targets {3}", ut + 1, tgtl[ut].tgt, tgtl[ut].dist, tgtl[ut].targetid), false);
				}
				targetDist mt = tgtl[0];
				thinkLog("found at least one field to move to " + mt.tgt + ", do it", true);
				bc.execMoveCharacterTo(bs.board[mt.tgt], false);
			}
			return true;
		}

		private void executeRangedAttack(int charid, BattleCharacter who, IBattleController bc) {
			BattleCharacter opp = viableTargetList[lastTarget[charid]];
			string deblog = "Target " + opp.cname + " is in LOS, attacking ranged";
			who.chosenaction = ActionChoice.ranged;
			if (who.isnpc) {
				// An NPC without shooting ammunition falls back to throwing.
				if (who.npc.ammoshoot > 0) {
					who.npc.currentWeapon = cAttackType.ranged;
				} else {
					who.npc.currentWeapon = cAttackType.throwing;
				}
			}
			if (who.currBP >= 3) {
				deblog += ", got enough BP, attacking ranged --- done";
				bc.execAttackCharacterAt(opp);
			} else {
				deblog += ", not enough BP, waiting --- done";
				bc.execWait();
			}
			thinkLog(deblog, true);							

		}

		private bool hasViableMagicalTarget(BattleCharacter who, IBattleController bc) {
			int charid = teamList.IndexOf(who);
			string[] splist = null;
			SerializableStringDictionary<MagicSkill> mslist = null;
			thinkLog("Checking for viable Magical target", false);
			if (!who.isnpc) {
				// player character, spell selection dependend on class as in 
				// who.pc.klasse.viableAIspells;
				splist = who.pc.klasse.viableAIspells;
				if (splist != null) {
					thinkLog("  Viable AI Spells for class " + who.pc.klasse.id + " = " + splist.JoinToString(", "), false);
				} else {
					thinkLog("  Viable AI Spells for class " + who.pc.klasse.id + " empty", false);
				}
				mslist = who.pc.magicskills;
			} else {
				thinkLog("  trying to retrieve NPC magic class " + who.npc.def.mclass, false);
				mslist = GlobalSettings.magic.getClass(who.npc.def.mclass);
				thinkLog("  Number of Spells available: " + mslist.Count, false);
				List<string> skK = new List<string>(mslist.Count);
				skK.AddRange(mslist.Keys);
				thinkLog("  Adding keys to Spell-List: " + mslist.Keys.JoinToString(", "), false);
				// NPC spells are shuffled so an NPC does not always pick the same first fitting
				// spell.
				skK.Shuffle();
				thinkLog("  Shuffled order: " + skK.JoinToString(", "), false);
				splist = skK.ToArray();
			}

			if (splist == null || splist.Length == 0) {
				thinkLog("  No Spells available", false);
				return false;
			}

			who.selSpell = "";
			bool firstRun = true;
			bool found = false;
			while (true) {
				// Each target that no spell fits is added to excludedRangedTarget, so
				// chooseLOSTarget returns the next closest one until a spell fits or no target
				// remains.
				while (!found && chooseLOSTarget(charid, who, bc)) {
					var opp = viableTargetList[lastTarget[charid]];
					int dist = bs.calculateDistance(who.position, opp.position);
					thinkLog("  Checking " + opp.cname + " as a magical Target, distance " + dist, false);
					int lae = who.chara.attr("cAE", false);
					// spell somehow possible, check availability
					foreach(string spell in splist)
					{
						// skip spells not in our spell list
						if (mslist.ContainsKey(spell)) {
							MagicSkill magicSkill = mslist[spell];
							// spell must be available at least
							if (magicSkill.val < -5) {
								thinkLog(string.Format("  Possible Spell {0} has value {1}, but needs -5", spell, magicSkill.val), false);
								continue;
							}
							if (magicSkill.range < dist) {
								thinkLog(string.Format("  Possible Spell {0} only has range of {1}", spell, magicSkill.range), false);
								continue;
							}
							int cae = magicSkill.calculateCost();
							if (cae > lae) {
								thinkLog(string.Format("  Possible Spell {0} has a base cost of {1}AE, but cAE only is {2}", spell, cae, lae), false);
								continue;
							}
							// On the first pass every spell is skipped for a target that already
							// carries a possession or badspell effect; the second pass drops this
							// check.
							if (firstRun) {
								// some spells should only be cast once, like 
								// - oppPossession or possessioncontroll
								if (opp.chara.hasDurableEffectOfType(DurableEffectBase.Type.possession)) {
									thinkLog("  Target already has a possession effect, skipping for now", false);
									continue;
								}
								// - oppBanFrage or oppBanGardi
								if (opp.chara.hasDurableEffectOfType(DurableEffectBase.Type.badspell)) {
									thinkLog("  Target already has a badspell effect, skipping for now", false);
									continue;
								}
							}
							thinkLog("  Possible Spell " + spell + " chosen", false);
							who.selSpell = spell;
							if (spell == "ignifaxius") {
								// The Ignifaxius setting is capped by a quarter of remaining AE
								// and by the skill value; with 20 AE and value 7, a setting from 1
								// to 5 is picked. Random.Range with ints excludes the upper bound,
								// hence +1.
								int maxsetting = Mathf.Min(lae / 4, magicSkill.val);
								who.selSpellSetting = UnityEngine.Random.Range(1, maxsetting + 1);
								thinkLog("  Ignifaxius setting " + who.selSpellSetting + " chosend", false);
							}
							break;
						} else {
							// spell not in our list
							thinkLog("  Possible Spell " + spell + " not found in mslist", false);
						}
					}
					if (who.selSpell == "") {
						thinkLog("  Excluding Character " + opp.chara.shortname + " for this round as viable target", false);
						excludedRangedTarget.Add(opp.uniqueid);
					} else {
						// found a spell for this target, so we shouldnt look any further
						found = true;
					}
				}
				// cleared unless a target was found, so the LOS search after this still skips the
				// excluded targets and returns the one the spell was chosen for
				if (!found)
					excludedRangedTarget.Clear();
				// if only unique effect spells were viable and we found no target, we should iterate again with the second run
				if (!found && firstRun) {
					firstRun = false;
					continue;
				}
				break;
			}
			thinkLog(who.selSpell != "" ? "  Found a target" : "  Did not find a target", false);
			return who.selSpell != "";
		}

		private void executeCastSpell(int charid, BattleCharacter who, IBattleController bc) {
			BattleCharacter opp = viableTargetList[lastTarget[charid]];
			string deblog = "Target " + opp.cname + " is in LOS, attacking magically";
			who.chosenaction = ActionChoice.magic;
			if (who.currBP >= 3) {
				deblog += string.Format(", got enough BP, attacking by Magic {0} (Setting {1}) --- done", who.selSpell, who.selSpellSetting);
				try {
					// A failing cast must not end the AI turn without an action, so any exception
					// becomes a wait.
					bc.execCastSpellAt(opp);
				} catch (RPGException e) {
					deblog += string.Format("RPGException casting spell '{0}': {1}, waiting for now", who.selSpell, e.Message);
					bc.execWait();
				} catch (Exception e) {
					deblog += string.Format("General Exception casting spell '{0}', waiting: {1}", who.selSpell, e.ToString());
					bc.execWait();
				}
			} else {
				deblog += ", not enough BP, waiting --- done";
				bc.execWait();
			}
			thinkLog(deblog, true);							
		}

		/// <summary>
		/// This is the main method that should be called every round
		/// where the character should think about his actions
		/// </summary>
		/// <param name="who">The current BattleCharacter</param>
		/// <param name="bc">the current battlecontroller</param>
		/// <param name="teamname">the name of the team, only used for debug lines</param>
		public IEnumerator think(BattleCharacter who, IBattleController bc, string teamname) {
			excludedRangedTarget.Clear();
			horrorList.Clear();
			// Characters that caused horriphobus on this one are left out of every target search
			// this turn.
			horrorList.AddRange(who.chara.getEffectList("horriphobus_origin"));
			thinkLog("Starting to Think for " + who.chara.shortname + " ID " + who.uniqueid + ", current BP " + who.currBP, false);
			bool action_possible = true;
			// first we need to find our character, team by team
			int charid = teamList.IndexOf(who);
			if (charid == -1) {
				thinkLog(who.cname + " is not on AI team " + teamname + ", waiting", true); 
				bc.execWait();
				return null;
			}

			// looks like we are on this team, then we should have a look at the character..
			// this method can influence the calling method to make the character end it's turn
			action_possible = checkGrounded(charid, who, bc);
			// and/or it's ability to do anything sensible, i.e. is out of BP
			if (action_possible) {
				action_possible = checkCanDoSomething(charid, who, bc);
			}
			// and/or it's cLe States or other ailments
			if (action_possible) {
				action_possible = checkEscaping(charid, who, bc);
			}
			if (!action_possible) {
				return null;
			}
			// until we get here, a character is supposed to attack in one way or the other
			// lets look, what target we should attack, if we have an own chosen list of targets,
			// i.e. humans will attack the opposite team members, while orcs and stuff will attack
			// the opponents, but not tier own
			viableTargetList = opponentList;
			// Under bannbaladin the character picks targets from its own team.
			if (who.chara.attr("bannbaladin", false) > 0) {
				thinkLog("Inverting List of viable Targets because of bannbaladin effect", false);
				viableTargetList = teamList;
			}

			// now we should decide which attack method to use, close attack, ranged or magical
			// first let's take a look at what we *can* do
			var chosenAttackType = cAttackType.melee;
			// if magic is usefull and possible, chose this first
			if (who.isnpc) {
				// Magic is chosen only with more than 5 AE and a spell that fits a visible target;
				// hasViableMagicalTarget also sets lastTarget and selSpell.
				if (who.chara.canDoMagic && who.chara.attr("cAE", false) > 5
					&& hasViableMagicalTarget(who, bc)) {
					thinkLog("choosing Magic as means of attack, spell " + who.selSpell, false);
					chosenAttackType = cAttackType.magic;
					who.chosenaction = ActionChoice.magic;
				} else if (who.npc.ammoshoot > 0) {
					thinkLog("choosing Ranged as means of attack", false);
					chosenAttackType = cAttackType.ranged;
					who.chosenaction = ActionChoice.ranged;
				} else if (who.npc.ammothrow > 0) {
					thinkLog("choosing throwing as means of attack", false);
					chosenAttackType = cAttackType.throwing;
					who.chosenaction = ActionChoice.ranged;
				} else {
					thinkLog("choosing melee as means of attack " + who.chara.canDoMagic 
						+ "/" + who.chara.attr("cAE", false) + "/" + who.npc.ammoshoot + "/" + who.npc.ammothrow, false);
					who.chosenaction = ActionChoice.melee;
				}
			} else {
				who.chosenaction = ActionChoice.melee;
				PlayerCharacter pc = who.pc;
				if (pc != null) {
					// Player characters cast only while UseMagic is on.
					if (UseMagic && pc.canDoMagic && pc.attr("cAE", false) > 5 && hasViableMagicalTarget(who, bc)) {
						thinkLog("choosing Magic as means of attack", false);
						chosenAttackType = cAttackType.magic;
						who.chosenaction = ActionChoice.magic;
					} else if (who.isRanged) {
						thinkLog("choosing Ranged as means of attack", false);
						chosenAttackType = cAttackType.ranged;
						who.chosenaction = ActionChoice.ranged;
					} 
				}
			}
	        if (chosenAttackType == cAttackType.melee) {
				thinkLog("trying to attack adjacent target", false);
				if (chooseAdjacentTarget(charid, who, bc)) {
					executeAttack(who, bc);
				} else {
					thinkLog("No adjacent Target found, approaching", false);
					chooseAndApproachMeleeTarget(charid, who, bc);
				}
				return null;
			}
			// ranged or magic actions
			thinkLog("trying to find target in LOS", false);
			if (chooseLOSTarget(charid, who, bc)) {
				thinkLog("Found at least one", false);
				if (chosenAttackType != cAttackType.magic) {
					if (who.isnpc) {
						executeRangedAttack(charid, who, bc);
					} else {
						string errorMessage = "";
						var canUseWeapon = CheckWeaponReady(who, out errorMessage);
						var hasWeapon = CheckHasWeapon(who);
						// If the ranged weapon cannot be used, the character tries to switch to
						// melee and waits, so the new weapon is used next turn.
						if (hasWeapon && canUseWeapon) {
							executeRangedAttack(charid, who, bc);	
						} else {	
							RequestSwitchCurrentWeaponToMelee(who.pc, who);							
							bc.execWait();
							return null;
						}							
					}					
				} else {
					executeCastSpell(charid, who, bc);
				}
				return null;
			}
			// seems we are on foot still, but need to get into LOS, so now we
			// have to find an eligible position with LOS to attack
			if (chooseAndApproachLOSAttackPosition(charid, who, bc)) {
				return null;
			}

			// now we have no other choice but walking to melee position ... earch for a viable
			// opponent
			chooseAndApproachMeleeTarget(charid, who, bc);
            return null;
        }

		void RequestSwitchCurrentWeaponToMelee (PlayerCharacter playerCharacter, BattleCharacter battleCharacter)
		{
			var willingToSwitchToCurrentInventoryOn = new List<string>();
			var mayPickUpFromCurrentInventoryOn = new List<string>();				
			foreach (var kvPair in playerCharacter.inventory) {
				// Only carried inventory slots are searched; empty slots are remembered in case
				// the weapon is moved out instead.
				if (kvPair.Key.StartsWith("inventory")) {
					// check if it is a hand weapon
					if (kvPair.Value != null) {
						var instance = kvPair.Value;
						var baseItem = instance.baseitem as WeaponDefinition;

						if (baseItem != null) {
							// check if it is a melee weapon
							if (baseItem.skill == "hiebwaffen" || baseItem.skill == "stichwaffen" || baseItem.skill == "schwerter"
													|| baseItem.skill == "aexte" || baseItem.skill == "speere" 
													|| baseItem.skill == "zweihaender" || baseItem.skill == "wurfwaffen" ) {
								willingToSwitchToCurrentInventoryOn.Add(kvPair.Key);
							}
						}
					} else {
						mayPickUpFromCurrentInventoryOn.Add(kvPair.Key);
					}	
				}					
			}

			var operationSucceeded = false;

			foreach (var oppositeSlotId in willingToSwitchToCurrentInventoryOn) {
				// The slot's weapon is swapped into the "weapon" slot; the first swap that works
				// ends the loop.
				operationSucceeded = TryChangeWeapon(playerCharacter, battleCharacter, oppositeSlotId, "weapon");
				if (operationSucceeded) {
					break;
				}
			}

			if (operationSucceeded == false && mayPickUpFromCurrentInventoryOn.Count > 0) {
				// If no swap worked, the held weapon is moved into the first empty inventory slot,
				// leaving the hand free.
				TryChangeWeapon(playerCharacter, battleCharacter, "weapon", mayPickUpFromCurrentInventoryOn[0]);
			}
		}

		bool TryChangeWeapon (PlayerCharacter playerCharacter, BattleCharacter battleCharacter, string oldpos, string newpos)
		{
			bool operationSucceeded = false;

			var oldpos1 = oldpos;
			var newpos1 = newpos;
			try {						
				playerCharacter.moveInventoryItem(oldpos1, newpos1);				
				operationSucceeded = true;
				Debug.Log("Attempted to swap ranged weapon with non ranged for character " + playerCharacter.shortname + ". Success = " + operationSucceeded);
				// Listeners are told only after moveInventoryItem returns without an RPGException.
				if (operationSucceeded && OnWeaponChanged != null) {
					OnWeaponChanged.Invoke(battleCharacter);
				}
			} catch (RPGException e) {
				Debug.Log("Caught exception while trying to swap ranged weapon with non ranged for character " + playerCharacter.shortname + ". Exception: " + e);
			}
			return operationSucceeded;
		}
			
		public delegate void WeaponChangedDelegate(BattleCharacter battleCharacter);

		/// <summary>
		/// Checks to see if the two characters are able to attack one another
		/// using whatever means.
		/// 
		/// NOTE: This method performs a more thorough check than is show to
		/// the player and may be further exploited in the future. Using it
		/// directly will avoid distracting the user from the intended action.
		/// </summary>
		/// <returns><c>true</c>, if attack was checked, <c>false</c> otherwise.</returns>
		/// <param name="attacker">Attacker.</param>
		/// <param name="defender">Defender.</param>
		public static bool CheckCanAttack(BattleCharacter attacker, BattleCharacter defender)
		{
			return attacker.canAttack(defender);
		}

		public static bool CheckCanDoMagic (BattleCharacter attacker) {
			return attacker.chara.canDoMagic && attacker.chara.attr("cAE", false) > 2;
		}

		public static bool CheckWeaponReady (BattleCharacter attacker, out string errorMessage) {
			bool weaponReady = true;
			errorMessage = "";

			try {
				attacker.checkWeaponReady ();
			} catch (RPGException e) {
				weaponReady = false;
				errorMessage = e.Message;
			}

			return weaponReady;
		}

		public static bool CheckHasWeapon (BattleCharacter attacker) {			
			return attacker.HasWeaponInHand ();
		}

		public static bool CheckMovementPoints(BattleCharacter attacker) {
			if (attacker.currBP < 3) {
				return false;
			}
			return true;
		}

		private bool CheckLineOfSight(BattleCharacter attacker, BattleCharacter defender) {
			return CheckLineOfSight (attacker, defender, bs);
		}

		public static bool CheckLineOfSight(BattleCharacter attacker, BattleCharacter defender, BattleState bs) {
			var distvector = new Vector2(attacker.position.X - defender.position.X, attacker.position.Y - defender.position.Y);
			var defenderpos = defender.position;
			var ds = bs.calculateLOS(attacker.position, defenderpos);
			if (ds.LastStep.LocationStraight.X != defenderpos.X || ds.LastStep.LocationStraight.Y != defenderpos.Y) {
				// no line of sight
				return false;
			}
			return true;
		}

		public static bool CheckDistanceRanged(BattleCharacter attacker, BattleCharacter defender) {
			var distvector = new Vector2(attacker.position.X - defender.position.X, attacker.position.Y - defender.position.Y);
			// Any distance above one orthogonal step, including a diagonal neighbour, counts as
			// ranged distance.
			return (attacker.isRanged && distvector.sqrMagnitude > 1.0f);
		}

		public static bool CheckDistanceMelee(BattleCharacter attacker, BattleCharacter defender) {
			var distvector = new Vector2(attacker.position.X - defender.position.X, attacker.position.Y - defender.position.Y);
			// sqrMagnitude of exactly 1 means orthogonally adjacent; diagonals give 2 and do not
			// count.
			return (!attacker.isRanged && distvector.sqrMagnitude == 1.0f);
		}

	}
}
