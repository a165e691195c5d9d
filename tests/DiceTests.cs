using System;
using System.Xml;
using Xunit;
using Random = UnityEngine.Random;

public class DiceTests
{
	[Fact]
	public void ExpressionRoundTripAndError()
	{
		foreach (var text in new[] { "2W6+1", "1W20", "3W6-2", "0", "5" })
			Assert.Equal(text, new Dice(new Dice(text).ToString()).ToString());
		Assert.Throws<FormatException>(() => new Dice("W"));
		Assert.Throws<FormatException>(() => new Dice("2W6+"));
		var d = new Dice("2W6+3");
		Assert.Equal(5, d.rangeL);
		Assert.Equal(15, d.rangeU);
		for (int i = 0; i < 200; i++)
			Assert.InRange(d.roll(), 5, 15);
	}

	[Fact]
	public void XmlNodeTextOrAttributes()
	{
		var doc = new XmlDocument();
		doc.LoadXml("<r><le>1W6+30</le><weapon sides=\"6\" modifier=\"4\" count=\"1\"/></r>");
		Assert.Equal("1W6+30", new Dice(doc.DocumentElement.SelectSingleNode("le")).ToString());
		Assert.Equal("1W6+4", new Dice(doc.DocumentElement.SelectSingleNode("weapon")).ToString());
		Assert.Equal(0, new Dice((XmlNode)null).roll());
	}

	[Fact]
	public void AttributeCheckOnBothSidesOfTarget()
	{
		int s = Rolls.SeedFor(12);
		Random.seed = s;
		Assert.True(Dice.rollAttribute(10, 2).isSuccess);
		Random.seed = s;
		var r = Dice.rollAttribute(10, 1);
		Assert.Equal(12, r.roll);
		Assert.False(r.isSuccess);
	}

	[Fact]
	public void SkillRollPaysRollsAboveAttributes()
	{
		Random.seed = 7;
		var r = Dice.rollSkill(10, 10, 10, 5, 0);
		int over = Math.Max(0, r.r1 - 10) + Math.Max(0, r.r2 - 10) + Math.Max(0, r.r3 - 10);
		Assert.Equal(5 - over, r.restskill);
		if (r.res != Dice.RollResult.autofailure && r.res != Dice.RollResult.criticalSuccess)
			Assert.Equal(r.restskill >= 0, r.isSuccess);
	}

	[Fact]
	public void BattleRollCriticalAndFumbleNeedConfirmation()
	{
		Random.seed = Rolls.SeedFor(1);
		var crit = Dice.rollBattle(30, 0);
		Assert.Equal(1, crit.roll);
		Assert.Equal(Dice.RollResult.criticalSuccess, crit.res);

		Random.seed = Rolls.SeedFor(20);
		var fumble = Dice.rollBattle(-5, 0);
		Assert.Equal(20, fumble.roll);
		Assert.True(fumble.isBadFail);

		Random.seed = Rolls.SeedFor(20);
		var saved = Dice.rollBattle(30, 0);
		Assert.Equal(Dice.RollResult.failure, saved.res);
		Assert.InRange(saved.confirm, 1, 20);
	}
}
