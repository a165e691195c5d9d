using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// Runs a battle: sets up the BattleState of a fight, lets the AI (or a hero's player) choose each
/// action and carries it out on the state, advances the initiative and ends the battle.
/// The arena is an engine scene, which is not built here: a plain open board of BoardSize stands
/// in for it, the heroes start on its west side, the monsters on its east side, and the escape
/// points lie in the middle of its four edges (north, east, south, west, as the fight's escape
/// directions 0 to 3).
/// </summary>
public class BattleController : IBattleController
{
	public const int BoardSize = 16;

	public BattleState bs;
	public FightDefinition fight;

	bool turnOver;
	int lastEscapeDir = -1;

	/// <summary>
	/// Starts a battle of the active party against the fight's monsters.
	/// </summary>
	public BattleState StartBattle(FightDefinition fd)
	{
		fight = fd;
		bs = new BattleState();
		bs.arenaname = fd.getArena();
		var tiles = new List<Tile>();
		for (int x = 0; x < BoardSize; x++)
			for (int y = 0; y < BoardSize; y++)
				tiles.Add(new Tile(x, y, true));
		bs.initializeBoard(tiles.ToArray());
		foreach (Tile t in bs.board.Values)
			t.FindNeighbours(bs.board);
		int mid = BoardSize / 2;
		bs.startposition = new List<Point> { new Point(3, mid), new Point(BoardSize - 4, mid) };
		bs.startposRadius = 2;
		bs.escape = new List<Point> { new Point(mid, BoardSize - 1), new Point(BoardSize - 1, mid), new Point(mid, 0), new Point(0, mid) };
		MCP.cp.bs = bs;
		bs.initializeChars(MCP.cp.ap.character, 0);
		bs.initializeOpps(fd.monster, 1);
		bs.initializeAI();
		bs.rollInitiative();
		lastEscapeDir = -1;
		Debug.Log("Battle " + fd.name + " in " + bs.arenaname + " begins");
		return bs;
	}

	/// <summary>
	/// The current character's turn: its side's AI chooses until the turn is over.
	/// </summary>
	public void RunTurn()
	{
		BattleCharacter who = bs.curChar;
		turnOver = false;
		for (int i = 0; i < 10 && !turnOver && !bs.battleOver(); i++)
			(who.teamnpc ? bs.npcai : bs.pcai).think(who, this, who.teamnpc ? "npc" : "pc");
		if (!turnOver && !bs.battleOver())
			endTurn();
	}

	/// <summary>
	/// Runs the AI-controlled characters' turns until the battle is over or it is the turn of a
	/// hero the player controls.
	/// </summary>
	public BattleResult Run(int maxTurns = 2000)
	{
		for (int i = 0; i < maxTurns && !bs.battleOver() && bs.curChar.aicontrolled; i++)
			RunTurn();
		return bs.result;
	}

	/// <summary>
	/// Ends the battle: XP on victory, weapon wear, the loot into the party's packs (what doesn't
	/// fit stays in the battle's loot), and after a flight the party stands at the fight's escape
	/// target.
	/// </summary>
	public BattleResult EndBattle()
	{
		bs.battleOver();
		bs.awardxp(fight.name, fight.extraAP);
		bs.postBattleHandling();
		if (bs.result == BattleResult.victory && fight.loot != null)
		{
			var won = new ItemSet(fight.loot);
			won.rollChanceAndPrice(1f, 1f);
			bs.loot.Merge(won);
		}
		if (bs.result == BattleResult.victory)
			foreach (var e in bs.loot.entry.ToList())
				try
				{
					MCP.cp.ap.addToInventory(e.item);
					bs.loot.entry.Remove(e);
				}
				catch (System.NotImplementedException full)
				{
					Debug.Log("Loot " + e.item.name + " stays in the battle: " + full.Message);
				}
		if (bs.result == BattleResult.fleeordie && lastEscapeDir != -1 && fight.escape[lastEscapeDir] != null)
			MCP.cp.setLocation(fight.escape[lastEscapeDir].escapeto, fight.escape[lastEscapeDir].lookdir);
		BattleResult result = bs.result;
		MCP.cp.bs = null;
		MCP.cp.ap.runEffectExpiration();
		Debug.Log("Battle " + fight.name + " ends: " + result);
		return result;
	}

	/// <summary>
	/// The screen reports that an action's display is done; the turn ends when asked or when the
	/// character has no BP left.
	/// </summary>
	public void VisualMoveDone(bool endTurnNow)
	{
		if (endTurnNow || bs.curChar.currBP <= 0)
			endTurn();
	}

	/// <summary>
	/// An attack the attacker can't make (out of reach, none left) is refused with nothing spent.
	/// </summary>
	public void execAttackCharacterAt(BattleCharacter target)
	{
		BattleCharacter who = bs.curChar;
		if (!who.canAttack(target))
		{
			Debug.Log(who.chara.shortname + " can't attack " + target.chara.shortname);
			return;
		}
		bool melee = who.canAttack(target, cAttackType.melee);
		bool isThrow = who.isnpc ? who.npc.currentWeapon == cAttackType.throwing : who.pc.hasItemEffect("throwing").Count > 0;
		bs.calculateAttack(who, target, melee, !melee && isThrow);
		who.weaponPostAttackHandling(bs);
		if (target.grounded)
			bs.handleDeadCharacter(target);
		if (who.currBP <= 0)
			endTurn();
	}

	public void execCastSpellAt(BattleCharacter target)
	{
		BattleCharacter who = bs.curChar;
		bs.calculateSpell(who, target, who.selSpell, who.selSpellSetting);
		if (bs.spawn != null)
		{
			bs.spawn.updateOccupation(bs.board);
			bs.spawn = null;
		}
		if (target.grounded)
			bs.handleDeadCharacter(target);
		endTurn();
	}

	/// <summary>
	/// Walks along the path towards the target as far as the BP reach; reaching an escape point
	/// with escape set leaves the battle.
	/// </summary>
	public void execMoveCharacterTo(Tile target, bool escape)
	{
		BattleCharacter who = bs.curChar;
		Path<Tile> path = bs.calculatePath(who.position, target.LocationStraight);
		if (path == null)
		{
			execWait();
			return;
		}
		List<Tile> steps = path.Reverse().ToList();
		int cost = 0;
		Tile reached = steps[0];
		for (int i = 1; i < steps.Count; i++)
		{
			int step = bs.adjacentDistance(steps[i - 1], steps[i]);
			if (cost + step > who.currBP)
				break;
			cost += step;
			reached = steps[i];
		}
		who.setPosition(reached.LocationStraight, bs.board);
		who.currBP -= cost;
		bs.OnCurrentBattleCharacterMoved();
		int dir = bs.escape.IndexOf(reached.LocationStraight);
		if (escape && dir != -1)
		{
			lastEscapeDir = dir;
			bs.handleEscape(who);
			endTurn();
		}
		else if (cost == 0 || who.currBP <= 0)
			endTurn();
	}

	public void execWait()
	{
		endTurn();
	}

	void endTurn()
	{
		turnOver = true;
		if (!bs.battleOver())
			bs.advanceIni();
	}
}
