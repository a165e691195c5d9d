/*
 * Battle tests on the started game. Each test after the first starts a new game and opens a fight
 * from the GlobalFight repository through MCP's battle controller. It then drives the fight
 * through the controller or the battle state's own methods and closes it with EndBattle. Rolls are
 * made reproducible by setting the shared Random.seed, often to a seed from Rolls.SeedFor, which
 * fixes the first W20 faces.
 */
using System.Linq;
using PRIVIVAN.Model;
using Xunit;
using Random = UnityEngine.Random;

public class BattleTests
{
	[Fact]
	public void GlobalFightsByLevel()
	{
		Game.Start();
		// Fixing the shared generator makes the level-2 pick between the two land fights
		// reproducible.
		Random.seed = 1;
		var low = GlobalFight.getRandomFight("land_", 2);
		Assert.Contains(low.name, new[] { "land_wolves", "land_orcs" });
		// lastChoiceCount gives the number of candidate fights: two at level 2 and one at level
		// 10, while at level 30 the call throws RPGException.
		Assert.Equal(2, GlobalFight.lastChoiceCount);
		Assert.Equal("land_bandits", GlobalFight.getRandomFight("land_", 10).name);
		Assert.Equal(1, GlobalFight.lastChoiceCount);
		Assert.Equal("crypt_dead", GlobalFight.getRandomFight("crypt", 10).name);
		Assert.Throws<RPGException>(() => GlobalFight.getRandomFight("land_", 30));
		var bandits = GlobalFight.repo["land_bandits"];
		Assert.Equal(3, bandits.monster.Count);
		Assert.Equal(2, bandits.monster[2].startin);
		Assert.Equal(2, bandits.loot.entry.Count);
		Assert.Equal(10, GlobalFight.repo["land_wolves"].escape[0].escapeto.x);
		// A new FightDefinition with nothing set gives this arena name.
		Assert.Equal("felsendungeon_1", new FightDefinition().getArena());
	}

	[Fact]
	public void FightRunsToVictory()
	{
		var cp = Game.NewGame();
		var battle = MCP.mInst.battle;
		var bs = battle.StartBattle(GlobalFight.repo["land_wolves"]);
		Assert.True(cp.inBattle);
		// The wolves fight has eight combatants, heroes and monsters counted together.
		Assert.Equal(8, bs.chars.Count);
		Assert.All(bs.board.Values, t => Assert.NotNull(t.AllNeighbours));
		// Initiative values in queue order must fall or stay level, so sorting them in descending
		// order must give the same list.
		var queue = bs.initiativequeue.Select(i => bs.chars[i].ini).ToList();
		Assert.Equal(queue.OrderByDescending(i => i), queue);

		int xpBefore = cp.ap.character.Sum(c => c.attr("XP"));
		// Run and RunTurn alternate until battleOver. The 2000 cap stops a fight that never ends,
		// so the assert fails instead of the test hanging.
		for (int i = 0; i < 2000 && !bs.battleOver(); i++)
		{
			battle.Run();
			if (!bs.battleOver())
				battle.RunTurn();
		}
		Assert.Equal(BattleResult.victory, bs.result);
		Assert.True(bs.chars.Where(c => c.isnpc).All(c => c.IsDead));
		Assert.Equal(BattleResult.victory, battle.EndBattle());
		Assert.False(cp.inBattle);
		Assert.True(cp.ap.character.Sum(c => c.attr("XP")) >= xpBefore + bs.xp + 5 - cp.ap.character.Count);
		// The party gains two of item 6 from the wolves, while the flight test below expects none.
		Assert.Equal(2, cp.ap.getItemCount(6));
		// Effects marked as battle effects are gone from the hero once the battle has ended.
		Assert.DoesNotContain(cp.ap.character[0].durableEffect, e => e.isBattleEffect);
	}

	[Fact]
	public void HeroesFleeToTheEscapeTarget()
	{
		var cp = Game.NewGame();
		var battle = MCP.mInst.battle;
		var bs = battle.StartBattle(GlobalFight.repo["land_wolves"]);
		// This is the square in the middle column of the board's last row.
		var north = bs.board[new Point(BattleController.BoardSize / 2, BattleController.BoardSize - 1)];
		for (int i = 0; i < 200 && !bs.battleOver(); i++)
		{
			battle.Run();
			if (!bs.battleOver())
				battle.execMoveCharacterTo(north, true);
		}
		Assert.Equal(BattleResult.fleeordie, bs.result);
		Assert.Contains(cp.ap.character, c => c.escaped);
		battle.EndBattle();
		// The party ends up at the escape target, whose x of 10 the first test asserts.
		Assert.Equal(10, cp.ap.loc.coords.x);
		Assert.Equal(20, cp.ap.loc.coords.z);
		Assert.Equal(0, cp.ap.getItemCount(6));
	}

	[Fact]
	public void HeroesAttackWhatTheyReachAndShootTheBow()
	{
		var cp = Game.NewGame();
		var archer = cp.ap.character[0];
		archer.addToInventory(new Item(3));
		// Twenty of item 4 go into the shield slot below. The single shot later leaves 19.
		archer.addToInventory(new Item(4) { count = 20 });
		archer.moveInventoryItem(archer.findInventoryItemWithId(3), "weapon");
		archer.moveInventoryItem(archer.findInventoryItemWithId(4), "shield");
		var battle = MCP.mInst.battle;
		var bs = battle.StartBattle(GlobalFight.repo["land_wolves"]);
		var wolf = bs.chars.First(c => c.isnpc);
		int le = wolf.chara.attr("cLE");
		var brawler = bs.chars.First(c => !c.isnpc && c.chara != archer);
		// The initiative is stepped until the brawler's turn, and this loops forever if the
		// brawler never comes up.
		while (bs.curChar != brawler)
			bs.advanceIni();
		int bp = brawler.currBP;
		// The wolf is out of the brawler's reach, so the asserts expect no damage, no BP spent and
		// the turn kept.
		battle.execAttackCharacterAt(wolf);
		Assert.Equal(le, wolf.chara.attr("cLE"));
		Assert.Equal(bp, brawler.currBP);
		Assert.Same(brawler, bs.curChar);

		while (bs.curChar.chara != archer)
			bs.advanceIni();
		battle.execAttackCharacterAt(wolf);
		// The shot uses one of the 20 and leaves no ranged attack for this turn.
		Assert.Equal(19, archer.inventory["shield"].count);
		Assert.Equal(0, bs.curChar.rangedLeft);
		battle.EndBattle();
	}

	[Fact]
	public void LootThatDoesNotFitStaysInTheBattle()
	{
		var cp = Game.NewGame();
		foreach (var pc in cp.ap.character)
			foreach (var slot in pc.inventory.Keys.Where(k => k.StartsWith("inventory")).ToList())
				pc.inventory[slot] = new Item(11);
		var battle = MCP.mInst.battle;
		var bs = battle.StartBattle(GlobalFight.repo["land_wolves"]);
		// Every monster is killed at once instead of the fight being played out.
		bs.killemall();
		Assert.Equal(BattleResult.victory, battle.EndBattle());
		Assert.False(cp.inBattle);
		Assert.DoesNotContain(cp.ap.character[0].durableEffect, e => e.isBattleEffect);
		// The loot that found no room, item 6, stays in the battle's loot set.
		Assert.Equal(6, bs.loot.entry.Single().item.itemid);
	}

	[Fact]
	public void AttackRulesCriticalFumbleAndXP()
	{
		var cp = Game.NewGame();
		var battle = MCP.mInst.battle;
		var bs = battle.StartBattle(GlobalFight.repo["land_orcs"]);
		var hero = bs.chars.First(c => !c.isnpc);
		var orc = bs.chars.First(c => c.isnpc);
		// The hero gets a high AT, and the orc gets no blocks, no armour and LE 100, so any damage
		// shows directly as 100 minus cLE.
		hero.chara.attribs["AT"].val = 30;
		orc.blocksLeft = 0;
		orc.chara.attribs["RS"].val = 0;
		orc.chara.attribs["cLE"].val = orc.chara.attribs["LE"].val = 100;

		// SeedFor leaves the generator past the throws it searched, so the seed is set again to
		// replay a first W20 of 1.
		Random.seed = Rolls.SeedFor(1);
		hero.meleeLeft = 1;
		bs.calculateAttack(hero, orc, true);
		int crit = 100 - orc.chara.attr("cLE");
		Assert.Equal("hit", bs.catkResult);
		// The test expects this hit to deal an even amount of at least 2.
		Assert.True(crit >= 2 && crit % 2 == 0);

		// A negative AT with a thrown 20 gives a miss with the reason atbumbler.
		hero.chara.attribs["AT"].val = -30;
		Random.seed = Rolls.SeedFor(20);
		hero.meleeLeft = 1;
		bs.calculateAttack(hero, orc, true);
		Assert.Equal("miss", bs.catkResult);
		Assert.Equal("atbumbler", bs.catkNoDamageReason);

		// Without its weapon the orc falls back to unarmed damage, and asking twice must give the
		// same dice.
		orc.chara.attribs["KK"].val = 17;
		orc.npc.destroyWeapon();
		Assert.Equal(cAttackType.unarmed, orc.npc.currentWeapon);
		Assert.Equal("1W6+2", orc.npc.getCurrentDamage().ToString());
		Assert.Equal("1W6+2", orc.npc.getCurrentDamage().ToString());
		Assert.Equal("1W6", ((WeaponDefinition)new Item(0).baseitem).damage.ToString());

		Assert.Equal(1, bs.avgPartyLevel);
		bs.killemall();
		Assert.True(bs.battleOver());
		Assert.Equal(BattleResult.victory, bs.result);
		Assert.Equal(2 * 10, bs.xp);
		battle.EndBattle();
	}


	[Fact]
	public void DamageAndSpawnSpellsInBattle()
	{
		var cp = Game.NewGame();
		var mage = Heroes.New("magician", "Mage");
		cp.ap.character[0] = mage;
		var battle = MCP.mInst.battle;
		var bs = battle.StartBattle(GlobalFight.repo["land_orcs"]);
		var caster = bs.chars.First(c => c.chara == mage);
		var orc = bs.chars.First(c => c.isnpc);
		int le = orc.chara.attr("cLE");
		int ae = mage.attr("cAE");

		// W20 faces of 2, 3 and 4 are set for the spell check, and the cast then costs the mage 4
		// AE.
		Random.seed = Rolls.SeedFor(2, 3, 4);
		bs.calculateSpell(caster, orc, "fulminictus", -99);
		Assert.Contains(bs.catkResult, new[] { "hit", "hitDie" });
		Assert.Equal(le - bs.catkDamage, orc.chara.attr("cLE"));
		Assert.True(bs.catkDamage >= 2);
		Assert.Equal(ae - 4, mage.attr("cAE"));

		int count = bs.chars.Count;
		mage.magicskills["skelettarius"].val = 10;
		Random.seed = Rolls.SeedFor(2, 3, 4);
		bs.calculateSpell(caster, caster, "skelettarius", -99);
		Assert.Equal("spawn", bs.catkResult);
		Assert.Equal(count + 1, bs.chars.Count);
		// The spawned character joins the heroes' side and the party AI's team list.
		Assert.False(bs.spawn.teamnpc);
		Assert.Equal(2, bs.spawn.npc.monsterid);
		Assert.Contains(bs.spawn, bs.pcai.teamList);

		// Three 20s make horriphobus miss.
		Random.seed = Rolls.SeedFor(20, 20, 20);
		bs.calculateSpell(caster, orc, "horriphobus", -99);
		Assert.Equal("miss", bs.catkResult);
		battle.EndBattle();
	}

	[Fact]
	public void AISpellSkipsATargetThatCarriesABadSpell()
	{
		var cp = Game.NewGame();
		var mage = Heroes.New("magician", "Mage");
		mage.magicskills["fulminictus"].val = 30;
		cp.ap.character[0] = mage;
		var battle = MCP.mInst.battle;
		var bs = battle.StartBattle(GlobalFight.repo["land_orcs"]);
		var caster = bs.chars.First(c => c.chara == mage);
		var near = bs.chars.First(c => c.isnpc);
		var far = bs.chars.Last(c => c.isnpc);
		int y = 0;
		// Every character moves onto its own square in column 15, so no one is left on the squares
		// used next.
		foreach (var c in bs.chars)
			c.setPosition(new Point(15, y++), bs.board);
		// The caster stands at (2, 8), the orc with boeserblick two columns away at (4, 8), and
		// the other orc five rows away at (2, 13).
		caster.setPosition(new Point(2, 8), bs.board);
		near.setPosition(new Point(4, 8), bs.board);
		far.setPosition(new Point(2, 13), bs.board);
		near.chara.addDurableEffect("boeserblick");
		int nearLE = near.chara.attr("cLE"), farLE = far.chara.attr("cLE");
		while (bs.curChar != caster)
			bs.advanceIni();
		// A fixed seed makes the AI's turn reproducible.
		Random.seed = 3;
		battle.RunTurn();
		// The AI spell must leave the orc carrying boeserblick unharmed and hurt the other orc.
		Assert.Equal(nearLE, near.chara.attr("cLE"));
		Assert.True(far.chara.attr("cLE") < farLE);
		battle.EndBattle();
	}
}
