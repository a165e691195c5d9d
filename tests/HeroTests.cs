/*
 * Tests of a single hero made with Heroes.New: class start values, checks, level-up, damage and
 * dying, effects over game time, inventory and items, rituals, spells, and the character file.
 * Some tests call Game.NewGame first to get a fresh party and quest state. Throws are fixed by
 * setting Random.seed, mostly to a seed from Rolls.SeedFor. Game time passes with Game.PassHours,
 * followed by runEffectExpiration where effects have to run out.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PRIVIVAN.Model;
using Xunit;
using Random = UnityEngine.Random;

public class HeroTests
{
	/// <summary>
	/// Every test needs the started game for its repositories, and Start does its work only once
	/// per run.
	/// </summary>
	public HeroTests() { Game.Start(); }

	[Fact]
	public void CreateHeroOfAClass()
	{
		var pc = Heroes.New("viking");
		Assert.Equal("viking", pc.klasse.id);
		Assert.Equal(5, pc.weaponskills["schwerter"].val);
		Assert.Equal(3, pc.weaponskills["schwerter"].atbonus);
		Assert.Equal(2, pc.weaponskills["schwerter"].pabonus);
		Assert.Equal(4, pc.skills["zechen"].val);
		Assert.Equal(2 + 1, pc.skills["orientierung"].val);
		Assert.Equal(-19, pc.magicskills["balsam"].val);
		Assert.Equal(1, pc.inventory["weapon"].itemid);
		Assert.Equal(5, pc.inventory["chest"].itemid);
		Assert.Equal(3, pc.attr("RS"));
		Assert.Equal("schwerter", pc.currentWeaponSkill);
		// The attack value is the base plus the sword skill's AT bonus of 3 asserted above.
		Assert.Equal(pc.atbase + 3, pc.attr("AT"));
		Assert.Equal(10, pc.currentWeaponDamage.rangeU);
		Assert.True(pc.attr("BP") > 0);
		Assert.False(pc.canDoMagic);
		var mage = Heroes.New("magician");
		Assert.True(mage.canDoMagic);
		Assert.Equal(5, mage.spellval("fulminictus"));
		Assert.Equal(12, mage.inventory["weapon"].itemid);
		Assert.Equal(9 - 2 * 7 - 2, pc.attr("MR"));
		foreach (GodChoice god in System.Enum.GetValues(typeof(GodChoice)))
		{
			pc.god = god;
			CharacterClass.repo["viking"].initSkillsAndSpells(pc);
		}
		Assert.Equal(3 + 1, pc.weaponskills["waffenlos"].val);
	}

	[Fact]
	public void ChecksRollAgainstAttributesSkillsAndWeapons()
	{
		var pc = Heroes.New("viking");
		// All seven attributes are 12, so a thrown 13 fails the plain MU check. With 1 as the
		// second argument, the same 13 passes.
		Random.seed = Rolls.SeedFor(13);
		Assert.False(pc.checkAttribute("MU").isSuccess);
		Random.seed = Rolls.SeedFor(13);
		var a = pc.checkAttribute("MU", 1);
		Assert.True(a.isSuccess);
		Assert.Equal(13, a.roll);

		// With throws of 13, 10 and 13 against attributes of 12, each 13 overshoots by 1, so 4 - 1
		// - 1 = 2 points of zechen remain.
		Random.seed = Rolls.SeedFor(13, 10, 13);
		var s = pc.checkSkill("zechen", 0);
		Assert.Equal(4 - 1 - 1, s.restskill);
		Assert.True(s.isSuccess);
		Random.seed = Rolls.SeedFor(13, 10, 13);
		Assert.False(pc.checkSkill("zechen", -3).isSuccess);

		pc.addDurableEffect("eff_hunger");
		Random.seed = Rolls.SeedFor(13, 10, 13);
		Assert.Equal(4 - 1 - 0 - 3, pc.checkSkill("zechen", 0).restskill);

		// A 1 followed by a 5 on the W20 gives a critical success on the AT check.
		Random.seed = Rolls.SeedFor(1, 5);
		Assert.Equal(Dice.RollResult.criticalSuccess, pc.checkWeapon("AT").res);
		Assert.Throws<NotSupportedException>(() => pc.checkAttribute("XX"));
		Assert.Throws<NotSupportedException>(() => pc.checkSkill("fliegen", 0));
	}

	[Fact]
	public void XPAndLevelUp()
	{
		Assert.Equal(1, BaseSettings.getLevel(99));
		Assert.Equal(2, BaseSettings.getLevel(100));
		Assert.Equal(4, BaseSettings.getLevel(600));
		var pc = Heroes.New("viking");
		Assert.Throws<RPGException>(() => pc.startLevelup());
		// 120 XP is past the 100 that level 2 needs, so a level-up becomes available, where before
		// startLevelup threw.
		pc.awardXP("test", 120);
		Assert.True(pc.levelupAvailable);
		int le = pc.attribs["LE"].val;
		var lu = pc.startLevelup();
		Assert.Equal(2, pc.level);
		Assert.Equal(le + lu.ledelta, pc.attribs["LE"].val);
		// The level-up's LE gain lies between 3 and 8 and has already been added to LE.
		Assert.InRange(lu.ledelta, 3, 8);
		// The seed makes the MU try reproducible, and the KK try after it is refused with
		// nomoretries.
		Random.seed = 3;
		pc.tryIncreaseAttribute("MU");
		Assert.Equal("chartext_nomoretries", Assert.Throws<RPGException>(() => pc.tryIncreaseAttribute("KK")).Message);
		pc.tryDecreaseAttribute("AG");
		Assert.Throws<RPGException>(() => pc.tryIncreaseAttribute("AG"));
		int tries = 0;
		// Zechen is raised while allowed, and the test expects 2 or 3 raises, leaving it between 4
		// and 6.
		while (pc.canEnhanceSkill("zechen", false))
		{
			pc.enhanceSkill("zechen", false);
			tries++;
		}
		Assert.InRange(tries, 2, 3);
		Assert.InRange(pc.skills["zechen"].val, 4, 6);
		Assert.False(pc.levelupDone());
		// Spending every remaining skill and weapon-skill raise makes a further raise throw and
		// the level-up count as done.
		foreach (var name in pc.skills.Keys.ToList())
			while (pc.canEnhanceSkill(name, false))
				pc.enhanceSkill(name, false);
		foreach (var name in pc.weaponskills.Keys.ToList())
			while (pc.canEnhanceSkill(name, true))
				pc.enhanceSkill(name, true);
		Assert.Equal("chartext_nomoreskillspellups", Assert.Throws<RPGException>(() => pc.enhanceSkill("zechen", false)).Message);
		Assert.True(pc.levelupDone());
		// After finalizing, attribute tries throw and no level-up is open.
		pc.finalizeLevelup();
		Assert.Throws<RPGException>(() => pc.tryIncreaseAttribute("MU"));
		Assert.False(pc.levelupAvailable);
	}

	[Fact]
	public void DamageHealingAndTheDyingChain()
	{
		var pc = Heroes.New("viking");
		// The armour's RS of 3 takes 3 of the 10, so 7 is dealt and cLE goes from 36 to 29.
		Assert.Equal(7, pc.dealDamage("hit", 10));
		Assert.Equal(29, pc.attr("cLE"));
		// Healing 20 stops at the maximum of 36.
		pc.healDamage(20, false);
		Assert.Equal(36, pc.attr("cLE"));
		// Fire damage of 5 less the armour's 3 gives 2, and with feuerbann set to 1, fire damage
		// of 9 gives 0.
		Assert.Equal(2, pc.dealDamage("burn", 5, Damagetype.fire));
		pc.addDurableEffect("feuerbann").effects["feuerbann"] = 1;
		Assert.Equal(0, pc.dealDamage("burn", 9, Damagetype.fire));

		// With true as the last argument, 30 mental damage makes the hero unconscious, 5 more make
		// the hero dying, healing 6 lifts both states, and 40 more kill the hero.
		pc.dealDamage("fall", 30, Damagetype.mental, true);
		Assert.True(pc.hasDurableEffect("unconscious"));
		Assert.False(pc.canAct);
		pc.dealDamage("fall", 5, Damagetype.mental, true);
		Assert.True(pc.hasDurableEffect("dying"));
		pc.healDamage(6, false);
		Assert.False(pc.hasDurableEffect("dying"));
		Assert.False(pc.hasDurableEffect("unconscious"));
		pc.dealDamage("fall", 40, Damagetype.mental, true);
		Assert.True(pc.isDead);
		// A dead hero takes no new effect, and an unknown effect name throws.
		Assert.Null(pc.addDurableEffect("betrunken"));
		Assert.Throws<RPGException>(() => new DurableEffect("no_such_effect", pc));
	}

	[Fact]
	public void EffectsExpireAndHandOnToFollowUps()
	{
		var pc = Heroes.New("viking");
		// A second betrunken does not stack, leaving one entry and KL down from 12 to 10.
		pc.addDurableEffect("betrunken");
		pc.addDurableEffect("betrunken");
		Assert.Single(pc.durableEffect, e => e.intname == "betrunken");
		Assert.Equal(10, pc.attr("KL"));

		// Effects of one group replace each other, so battlestance_3 displaces battlestance_1.
		pc.addDurableEffect("battlestance_1");
		pc.addDurableEffect("battlestance_3");
		Assert.Equal(new[] { "battlestance_3" }, pc.durableEffect.Where(e => e.group == "battlestance").Select(e => e.intname));

		pc.dealDamage("fall", 37, Damagetype.mental, true);
		Assert.True(pc.hasDurableEffect("dying"));
		// After 7 hours betrunken has run out and KL is back at 12, while dying lasts, and 6 hours
		// more kill the hero.
		Game.PassHours(7);
		pc.runEffectExpiration();
		Assert.False(pc.hasDurableEffect("betrunken"));
		Assert.Equal(12, pc.attr("KL"));
		Assert.True(pc.hasDurableEffect("dying"));
		Game.PassHours(6);
		pc.runEffectExpiration();
		Assert.True(pc.isDead);
	}

	[Fact]
	public void IntervalEffectsDealEveryHit()
	{
		Game.NewGame();
		var pc = Heroes.New("viking");
		pc.addDurableEffect("gift_schwach");
		int afterAdd = pc.attr("cLE");
		// The three 1W6 hits are rolled ahead from seed 11, and the seed is then set back so that
		// runEffectExpiration draws the same three throws.
		Game.PassHours(7);
		Random.seed = 11;
		var d = new Dice("1W6");
		int threeHits = d.roll() + d.roll() + d.roll();
		Random.seed = 11;
		pc.runEffectExpiration();
		Assert.Equal(afterAdd - threeHits, pc.attr("cLE"));
		Assert.False(pc.hasDurableEffect("gift_schwach"));
	}

	[Fact]
	public void InventoryAndEquipmentRules()
	{
		var pc = Heroes.New("viking");
		int weight = pc.invweight;
		// 25 of item 4 fill one stack of 20 and start another of 5.
		pc.addToInventory(new Item(4) { count = 15 });
		pc.addToInventory(new Item(4) { count = 10 });
		var arrows = pc.inventory.Where(kv => kv.Value != null && kv.Value.itemid == 4).Select(kv => kv.Value.count).ToList();
		Assert.Equal(new[] { 20, 5 }, arrows);
		Assert.Equal(weight + 50, pc.invweight);

		// The free slot is looked up before adding, so it names the slot where the new item lands.
		string axe = pc.findFreeInventorySlot();
		pc.addToInventory(new Item(2));
		int atSword = pc.attr("AT");
		// With an AT bonus of 1, equipping the axe gives an AT of base + 1, and the sword moves to
		// the axe's old slot.
		pc.weaponskills["hiebwaffen"].atbonus = 1;
		Assert.True(pc.moveInventoryItem(axe, "weapon"));
		Assert.Equal(2, pc.inventory["weapon"].itemid);
		Assert.Equal(1, pc.inventory[axe].itemid);
		Assert.Equal(pc.atbase + 1, pc.attr("AT"));
		Assert.NotEqual(atSword, pc.attr("AT"));

		// Each rule throws its own message: the axe in the chest slot, the staff for this class,
		// the axe while the shield slot is filled, and eight of item 5 over the carry weight.
		Assert.Equal("slotrestriction", Assert.Throws<RPGException>(() => pc.moveInventoryItem(axe, "chest")).Message);
		string staff = pc.findFreeInventorySlot();
		pc.addToInventory(new Item(12));
		Assert.Equal("classrestriction", Assert.Throws<RPGException>(() => pc.moveInventoryItem(staff, "weapon")).Message);
		Assert.Equal(1, pc.inventory[axe].itemid);

		pc.moveInventoryItem("weapon", axe);
		pc.inventory["shield"] = new Item(1);
		Assert.Equal("twohanded", Assert.Throws<RPGException>(() => pc.moveInventoryItem(axe, "weapon")).Message);
		Assert.Equal("maxcarryweight", Assert.Throws<RPGException>(() => pc.addToInventory(new Item(5) { count = 8 })).Message);

		int bp = pc.attr("BP");
		// Four more of item 5 add weight and lower BP.
		for (int i = 0; i < 4; i++) pc.addToInventory(new Item(5));
		Assert.True(pc.attr("BP") < bp);

		pc.moveInventoryItem("weapon", pc.findFreeInventorySlot());
		pc.inventory["shield"] = null;
		pc.moveInventoryItem(axe, "weapon");
		// Damage of 2 lowers the weapon's BF to 5, and once the weapon is broken, checkWeaponReady
		// throws.
		pc.DamageWeapon("test", 2);
		Assert.Equal(5, pc.inventory["weapon"].BF);
		pc.breakItem("weapon");
		Assert.True(pc.inventory["weapon"].isBroken);
		Assert.Throws<RPGException>(() => pc.checkWeaponReady());
	}

	/// <summary>
	/// Gives the slot holding the item, or "" where no slot does, as the hunger test shows.
	/// </summary>
	static string Slot(PlayerCharacter pc, int itemid) => pc.findInventoryItemWithId(itemid);

	[Fact]
	public void UseAndConsumeItems()
	{
		var pc = Heroes.New("viking");
		// Hunger drops from 60 to 20, and the ration stack from 3 to 2.
		pc.attribs["hunger"].val = 60;
		string ration = Slot(pc, 6);
		pc.consumeItem(ration);
		Assert.Equal(20, pc.attr("hunger"));
		Assert.Equal(2, pc.inventory[ration].count);

		string water = Slot(pc, 7);
		// Thirst drops from 70 to 20, and the water item keeps 4 uses.
		pc.attribs["thirst"].val = 70;
		pc.consumeItem(water);
		Assert.Equal(20, pc.attr("thirst"));
		Assert.Equal(4, pc.inventory[water].uses);

		pc.addToInventory(new Item(10));
		string poison = Slot(pc, 10);
		var entry = new ItemSet.ItemEntry { item = pc.inventory[poison], originslot = poison };
		// Using item 10 gives gift_schwach and empties its slot, and item 9 then removes the
		// effect and is used up too.
		pc.operateItem(entry, "use");
		Assert.True(pc.hasDurableEffect("gift_schwach"));
		Assert.Null(pc.inventory[poison]);

		pc.addToInventory(new Item(9));
		string potion = Slot(pc, 9);
		pc.operateItem(new ItemSet.ItemEntry { item = pc.inventory[potion], originslot = potion }, "use");
		Assert.False(pc.hasDurableEffect("gift_schwach"));
		Assert.Null(pc.inventory[potion]);

		// A new game before the scroll means the step of q_letter is read from a fresh quest
		// state.
		Game.NewGame();
		pc.addToInventory(new Item(15));
		string scroll = Slot(pc, 15);
		// Reading the scroll throws executescript with the script text as data, and the quest has
		// moved to step 1.
		var e = Assert.Throws<RPGException>(() => pc.operateItem(new ItemSet.ItemEntry { item = pc.inventory[scroll], originslot = scroll }, "use"));
		Assert.Equal("executescript", e.Message);
		Assert.Equal("var scrollread = 1;", e.data[0]);
		Assert.Equal(1, MCP.cp.getQuestState("q_letter").step);
		// An entry without an item throws.
		Assert.Throws<RPGException>(() => pc.operateItem(new ItemSet.ItemEntry { originslot = "inventory20" }, "use"));
	}

	[Fact]
	public void HungerThirstAndItemExpiryOverTime()
	{
		var first = Game.NewGame().ap.character[0];
		var pc = MCP.cp.ap.character[1];
		// From hunger 48, three hours leave it between 8 and 12, no item 6 remains, and both
		// heroes' item 13 has turned into item 14.
		pc.attribs["hunger"].val = 48;
		pc.addToInventory(new Item(6));
		pc.addToInventory(new Item(13));
		first.addToInventory(new Item(13));
		string torch = Slot(pc, 13), firstTorch = Slot(first, 13);
		Game.PassHours(3);
		Assert.InRange(pc.attr("hunger"), 8, 12);
		Assert.Equal("", Slot(pc, 6));
		Assert.Equal(14, pc.inventory[torch].itemid);
		Assert.Equal(14, first.inventory[firstTorch].itemid);

		// At hunger 99, one hour brings eff_hunger and a loss of LE, and lowering hunger by 60
		// removes the effect.
		pc.attribs["hunger"].val = 99;
		int le = pc.attr("cLE");
		Game.PassHours(1);
		Assert.True(pc.hasDurableEffect("eff_hunger"));
		Assert.True(pc.attr("cLE") < le);
		pc.modifyHunger(-60);
		Assert.False(pc.hasDurableEffect("eff_hunger"));
	}

	[Fact]
	public void RitualRaisesTheItemLevel()
	{
		var pc = Heroes.New("magician");
		var ritual = pc.klasse.magicritual["stabzauber"];
		// Faces of 3, 4 and 5 pass the ritual, so the weapon reaches level 1, becomes magical, and
		// cAE ends at 21.
		Random.seed = Rolls.SeedFor(3, 4, 5);
		Assert.True(pc.executeRitual(ritual.level[0], 0));
		Assert.Equal(1, pc.inventory["weapon"].level);
		Assert.True(pc.inventory["weapon"].isMagical);
		Assert.Equal(21, pc.attr("cAE"));
		// The ritual leaves a block effect. Once it is removed the next try fails with
		// ritualitemmissing, and a viking fails with cantDoMagic.
		Assert.Equal("blockeffect", Assert.Throws<RPGException>(() => pc.executeRitual(ritual.level[1], 0)).Message);
		pc.removeDurableEffect("stabzauber_block");
		Assert.Equal("ritualitemmissing", Assert.Throws<RPGException>(() => pc.executeRitual(ritual.level[0], 0)).Message);
		Assert.Equal("cantDoMagic", Assert.Throws<RPGException>(() => Heroes.New("viking").executeRitual(ritual.level[0], 0)).Message);
	}

	[Fact]
	public void CastASpellOutsideBattle()
	{
		var pc = Heroes.New("magician");
		var spell = pc.magicskills["armatrutz"];
		// The spell is prepared at its own value before the check, and exec then applies it to the
		// caster.
		spell.prepare(spell.val, pc);
		Random.seed = Rolls.SeedFor(2, 3, 4);
		var res = pc.checkSpell("armatrutz", spell.getModifier(pc));
		Assert.True(res.isSuccess);
		spell.exec(res, pc, pc);
		// cAE drops from 31 to 26, and armatrutz adds RS 3, which still holds one hour later.
		Assert.Equal(31 - 5, pc.attr("cAE"));
		Assert.Equal(3 + 0, pc.durableEffect.Single(e => e.intname == "armatrutz").effects["RS"]);
		int rs = pc.attr("RS");
		Game.PassHours(1);
		pc.runEffectExpiration();
		Assert.True(pc.hasDurableEffect("armatrutz"));
		Assert.Equal(rs, pc.attr("RS"));

		var heal = pc.magicskills["balsam"];
		heal.prepare(heal.val, pc);
		// Two 20s make balsam a bad failure that still costs AE, taking it from 26 to 20.
		Random.seed = Rolls.SeedFor(20, 20, 5);
		var failed = pc.checkSpell("balsam", heal.getModifier(pc));
		Assert.True(failed.isBadFail);
		Assert.Equal(26 - 6, pc.attr("cAE"));

		// With 2 AE left balsam cannot be cast, and a spell whose effect text is not understood
		// throws when its executor is built.
		pc.attribs["cAE"].val = 2;
		Assert.Throws<RPGException>(() => pc.checkSpell("balsam"));
		var doc = new System.Xml.XmlDocument();
		doc.LoadXml("<spell intname=\"x\"><effect>nonsense</effect></spell>");
		Assert.Throws<RPGException>(() => new MagicSkillType(doc.DocumentElement).executor(1, pc));
	}

	[Fact]
	public void CharacterFileRoundTrip()
	{
		var pc = Heroes.New("viking", "Roundtrip");
		pc.addDurableEffect("betrunken");
		pc.inventory["weapon"].BF = 4;
		// The file goes to the character folder under the lower-cased short name, a second save
		// gets 001 appended, and the unique id carries over from one file to the next.
		pc.saveCharacter();
		string file = System.IO.Path.Combine(GlobalSettings.CharacterPath, "roundtrip.privivan1char");
		Assert.True(File.Exists(file));
		var back = Load(file);
		Assert.Equal("Roundtrip", back.shortname);
		Assert.Equal("viking", back.klasse.id);
		Assert.Equal(5, back.weaponskills["schwerter"].val);
		Assert.Equal(4, back.inventory["weapon"].BF);
		Assert.Equal(3, back.inventory[Slot(back, 6)].count);
		Assert.True(back.hasDurableEffect("betrunken"));
		Assert.Equal(10, back.attr("KL"));
		Assert.Equal(pc.attr("AT"), back.attr("AT"));
		Assert.False(string.IsNullOrEmpty(back.uniqueid));
		back.saveCharacter();
		var again = Load(System.IO.Path.Combine(GlobalSettings.CharacterPath, "roundtrip001.privivan1char"));
		Assert.Equal(back.uniqueid, again.uniqueid);
	}

	/// <summary>
	/// XmlSerializer fills the object, and doLoad is called on it before it is returned.
	/// </summary>
	static PlayerCharacter Load(string file)
	{
		using (var reader = new StreamReader(file))
		{
			var pc = (PlayerCharacter)new XmlSerializer(typeof(PlayerCharacter)).Deserialize(reader);
			pc.doLoad();
			return pc;
		}
	}
}
