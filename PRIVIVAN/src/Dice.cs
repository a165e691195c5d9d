using System;
using System.Text.RegularExpressions;
using System.Xml;
using Random = UnityEngine.Random;

/// <summary>
/// A die expression such as "1W6", "2W6+1", "3W20-2" (count W sides, plus modifier) or a bare
/// number ("0"), and the checks of the rule system: attribute, skill and battle rolls.
/// A positive check modifier makes a check easier.
/// </summary>
public class Dice
{
	public enum RollResult { failure, success, criticalSuccess, autofailure }

	/// <summary>One W20 against a target (attribute and battle checks).</summary>
	public class SingleRoll
	{
		public RollResult res;
		public int roll;
		public int confirm;

		public bool isSuccess { get { return res == RollResult.success || res == RollResult.criticalSuccess; } }
		public bool isBadFail { get { return res == RollResult.autofailure; } }
	}

	/// <summary>Three W20 against three attributes, paid from the skill value.</summary>
	public class SkillRoll
	{
		public RollResult res;
		public int r1;
		public int r2;
		public int r3;
		public int restskill;

		public bool isSuccess { get { return res == RollResult.success || res == RollResult.criticalSuccess; } }
		public bool isBadFail { get { return res == RollResult.autofailure; } }
	}

	static readonly Regex expression = new Regex(@"^\s*(?:(\d*)\s*[Ww]\s*(\d+)\s*(?:([+-])\s*(\d+))?|([+-]?\d+))\s*$");

	public int sides;
	public int count;
	public int modifier;
	public float multiplier = 1f;

	public Dice() { }

	public Dice(int sides, int modifier, int count)
	{
		this.sides = sides;
		this.modifier = modifier;
		this.count = count;
	}

	public Dice(Dice other)
	{
		sides = other.sides;
		count = other.count;
		modifier = other.modifier;
		multiplier = other.multiplier;
	}

	/// <exception cref="FormatException">The text is no die expression.</exception>
	public Dice(string dicestring)
	{
		Match m = dicestring == null ? Match.Empty : expression.Match(dicestring);
		if (!m.Success)
			throw new FormatException("Not a die expression: '" + dicestring + "'");
		if (m.Groups[5].Success)
		{
			modifier = int.Parse(m.Groups[5].Value);
			return;
		}
		count = m.Groups[1].Value == "" ? 1 : int.Parse(m.Groups[1].Value);
		sides = int.Parse(m.Groups[2].Value);
		if (m.Groups[3].Success)
			modifier = int.Parse(m.Groups[4].Value) * (m.Groups[3].Value == "-" ? -1 : 1);
	}

	/// <summary>
	/// The expression in the node's text, else the attributes sides, modifier and count of the
	/// node; no node gives a die that always rolls 0.
	/// </summary>
	public Dice(XmlNode node)
	{
		if (node == null)
			return;
		if (node.InnerText.Trim() != "")
		{
			Dice d = new Dice(node.InnerText);
			sides = d.sides; count = d.count; modifier = d.modifier;
			return;
		}
		sides = XmlTools.tryGetAttributeInt(node.Attributes["sides"], 0, false);
		modifier = XmlTools.tryGetAttributeInt(node.Attributes["modifier"], 0, false);
		count = XmlTools.tryGetAttributeInt(node.Attributes["count"], sides > 0 ? 1 : 0, false);
	}

	public int rangeL { get { return (int)((count * Math.Min(1, sides) + modifier) * multiplier); } }

	public int rangeU { get { return (int)((count * sides + modifier) * multiplier); } }

	/// <summary>One throw: the sum of the dice plus the modifier, times the multiplier.</summary>
	public int roll()
	{
		int sum = modifier;
		for (int i = 0; i < count; i++)
			sum += w(sides);
		return (int)(sum * multiplier);
	}

	public static int roll(int sides, int modifier, int count)
	{
		return new Dice(sides, modifier, count).roll();
	}

	public static int roll(string dicestring)
	{
		return new Dice(dicestring).roll();
	}

	public override string ToString()
	{
		if (count == 0 || sides == 0)
			return modifier.ToString();
		return count + "W" + sides + (modifier == 0 ? "" : modifier.ToString("+#;-#"));
	}

	static int w(int sides)
	{
		return sides < 1 ? 0 : Random.Range(1, sides + 1);
	}

	/// <summary>One W20; success when it is at most value + mod.</summary>
	public static SingleRoll rollAttribute(int target, int mod)
	{
		SingleRoll r = new SingleRoll();
		r.roll = w(20);
		r.res = r.roll <= target + mod ? RollResult.success : RollResult.failure;
		return r;
	}

	/// <summary>
	/// One W20 against target + mod. A 1 is confirmed by a second roll against the same target to
	/// a critical success, a 20 whose confirm roll fails is a fumble (autofailure).
	/// </summary>
	public static SingleRoll rollBattle(int target, int mod)
	{
		SingleRoll r = rollAttribute(target, mod);
		if (r.roll == 1)
		{
			r.confirm = w(20);
			r.res = r.confirm <= target + mod ? RollResult.criticalSuccess : RollResult.success;
		}
		else if (r.roll == 20)
		{
			r.confirm = w(20);
			r.res = r.confirm <= target + mod ? RollResult.failure : RollResult.autofailure;
		}
		return r;
	}

	/// <summary>
	/// 3W20, each against one attribute; skill + mod points pay for what is rolled above the
	/// attributes, restskill is what is left (negative when short). Two 1s succeed critically,
	/// two 20s fail automatically.
	/// </summary>
	public static SkillRoll rollSkill(int attr1, int attr2, int attr3, int skill, int mod)
	{
		SkillRoll r = new SkillRoll();
		r.r1 = w(20);
		r.r2 = w(20);
		r.r3 = w(20);
		int points = skill + mod;
		r.restskill = points - Math.Max(0, r.r1 - attr1) - Math.Max(0, r.r2 - attr2) - Math.Max(0, r.r3 - attr3);
		int ones = (r.r1 == 1 ? 1 : 0) + (r.r2 == 1 ? 1 : 0) + (r.r3 == 1 ? 1 : 0);
		int twenties = (r.r1 == 20 ? 1 : 0) + (r.r2 == 20 ? 1 : 0) + (r.r3 == 20 ? 1 : 0);
		if (twenties >= 2)
			r.res = RollResult.autofailure;
		else if (ones >= 2)
			r.res = RollResult.criticalSuccess;
		else
			r.res = r.restskill >= 0 ? RollResult.success : RollResult.failure;
		return r;
	}
}
