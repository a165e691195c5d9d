using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PRIVIVAN.Model;
using Xunit;
using Random = UnityEngine.Random;

public class HeroTests
{
	public HeroTests() { Game.Start(); }

	[Fact]
	public void CreateHeroOfAClass()
	{
		var pc = Heroes.New("viking");
		Assert.Equal("viking", pc.klasse.id);
		Assert.Equal(5, pc.weaponskills["schwerter"].val);
		Assert.Equal(4, pc.skills["zechen"].val);
		Assert.Equal(1, pc.inventory["weapon"].itemid);
		Assert.Equal(5, pc.inventory["chest"].itemid);
		Assert.Equal(36, pc.attr("LE"));
		Assert.Equal(3, pc.attr("RS"));
		Assert.Equal("schwerter", pc.currentWeaponSkill);
		Assert.Equal(pc.atbase + pc.weaponskills["schwerter"].atbonus, pc.attr("AT"));
		Assert.Equal(10, pc.currentWeaponDamage.rangeU);
		Assert.True(pc.attr("BP") > 0);
		Assert.False(pc.canDoMagic);
		var mage = Heroes.New("magician");
		Assert.True(mage.canDoMagic);
		Assert.Equal(31, mage.attr("AE"));
		Assert.Equal(5, mage.spellval("fulminictus"));
	}

	/// <summary>A seed whose first three W20 are the given faces, tried in order.</summary>
	static int SeedFor(params int[] faces)
	{
		for (int s = 0; ; s++)
		{
			Random.seed = s;
			if (faces.All(f => Random.Range(1, 21) == f))
				return s;
		}
	}

	[Fact]
	public void ChecksRollAgainstAttributesSkillsAndWeapons()
	{
		var pc = Heroes.New("viking");
		Random.seed = SeedFor(13);
		Assert.False(pc.checkAttribute("MU").isSuccess);
		Random.seed = SeedFor(13);
		var a = pc.checkAttribute("MU", 1);
		Assert.True(a.isSuccess);
		Assert.Equal(13, a.roll);

		Random.seed = SeedFor(13, 10, 13);
		var s = pc.checkSkill("zechen", 0);
		Assert.Equal(4 - 1 - 1, s.restskill);
		Assert.True(s.isSuccess);
		Random.seed = SeedFor(13, 10, 13);
		Assert.False(pc.checkSkill("zechen", -3).isSuccess);

		pc.addDurableEffect("eff_hunger");
		Random.seed = SeedFor(13, 10, 13);
		Assert.Equal(4 - 1 - 0 - 3, pc.checkSkill("zechen", 0).restskill);

		Random.seed = SeedFor(1, 5);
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
		pc.awardXP("test", 120);
		Assert.True(pc.levelupAvailable);
		int le = pc.attribs["LE"].val;
		var lu = pc.startLevelup();
		Assert.Equal(2, pc.level);
		Assert.Equal(le + lu.ledelta, pc.attribs["LE"].val);
		Assert.InRange(lu.ledelta, 3, 8);
		Random.seed = 3;
		pc.tryIncreaseAttribute("MU");
		Assert.Equal("chartext_nomoretries", Assert.Throws<RPGException>(() => pc.tryIncreaseAttribute("KK")).Message);
		pc.tryDecreaseAttribute("AG");
		Assert.Throws<RPGException>(() => pc.tryIncreaseAttribute("AG"));
		int tries = 0;
		while (pc.canEnhanceSkill("zechen", false))
		{
			pc.enhanceSkill("zechen", false);
			tries++;
		}
		Assert.InRange(tries, 2, 3);
		Assert.InRange(pc.skills["zechen"].val, 4, 6);
		Assert.False(pc.levelupDone());
		foreach (var name in pc.skills.Keys.ToList())
			while (pc.canEnhanceSkill(name, false))
				pc.enhanceSkill(name, false);
		foreach (var name in pc.weaponskills.Keys.ToList())
			while (pc.canEnhanceSkill(name, true))
				pc.enhanceSkill(name, true);
		Assert.Equal("chartext_nomoreskillspellups", Assert.Throws<RPGException>(() => pc.enhanceSkill("zechen", false)).Message);
		Assert.True(pc.levelupDone());
		pc.finalizeLevelup();
		Assert.Throws<RPGException>(() => pc.tryIncreaseAttribute("MU"));
		Assert.False(pc.levelupAvailable);
	}

	static void PassHours(float hours)
	{
		UnityEngine.Engine.Frame(hours * 3600f / GlobalSettings.time.normalTimeFactor);
	}

	[Fact]
	public void DamageHealingAndTheDyingChain()
	{
		var pc = Heroes.New("viking");
		Assert.Equal(7, pc.dealDamage("hit", 10));
		Assert.Equal(29, pc.attr("cLE"));
		pc.healDamage(20, false);
		Assert.Equal(36, pc.attr("cLE"));
		Assert.Equal(2, pc.dealDamage("burn", 5, Damagetype.fire));
		pc.addDurableEffect("feuerbann").effects["feuerbann"] = 1;
		Assert.Equal(0, pc.dealDamage("burn", 9, Damagetype.fire));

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
		Assert.Null(pc.addDurableEffect("betrunken"));
		Assert.Throws<RPGException>(() => new DurableEffect("no_such_effect", pc));
	}

	[Fact]
	public void EffectsExpireAndHandOnToFollowUps()
	{
		var pc = Heroes.New("viking");
		pc.addDurableEffect("betrunken");
		pc.addDurableEffect("betrunken");
		Assert.Single(pc.durableEffect, e => e.intname == "betrunken");
		Assert.Equal(10, pc.attr("KL"));

		pc.addDurableEffect("battlestance_1");
		pc.addDurableEffect("battlestance_3");
		Assert.Equal(new[] { "battlestance_3" }, pc.durableEffect.Where(e => e.group == "battlestance").Select(e => e.intname));

		pc.dealDamage("fall", 37, Damagetype.mental, true);
		Assert.True(pc.hasDurableEffect("dying"));
		PassHours(7);
		pc.runEffectExpiration();
		Assert.False(pc.hasDurableEffect("betrunken"));
		Assert.Equal(12, pc.attr("KL"));
		Assert.True(pc.hasDurableEffect("dying"));
		PassHours(6);
		pc.runEffectExpiration();
		Assert.True(pc.isDead);
	}

	[Fact]
	public void IntervalEffectsDealTheirDamage()
	{
		var pc = Heroes.New("viking");
		pc.addDurableEffect("dumpfschaedel");
		int afterAdd = pc.attr("cLE");
		Assert.InRange(afterAdd, 33, 35);
		PassHours(12);
		pc.runEffectExpiration();
		Assert.Equal(afterAdd, pc.attr("cLE"));
		PassHours(37);
		pc.runEffectExpiration();
		Assert.InRange(afterAdd - pc.attr("cLE"), 2, 6);
		Assert.Equal(10, pc.attr("KK"));
	}
}
