using static Dice;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PRIVIVAN.Model {
	//Abstract baseclass for all spells

	/// <summary>
	/// Base magic effect.
	/// Functionality: Calculates Cost, Damage, additional modifiers, 
	/// </summary>
	public abstract class BaseMagicEffect
	{
		/// <summary>
		/// Damage starts at 0 and the effect starts as neither positive nor a spawn; subclasses
		/// change these as needed.
		/// </summary>
		public BaseMagicEffect(int skill, Character _caster)
		{
			sk = skill;
			casterDamage = 0;
			targetDamage = 0;
			caster = _caster;
			isPositive = false;
			isSpawn = false;
		}
        
		public virtual bool CanHaveNegativeCost { get { return false; } }
		public virtual bool needSettings { get { return false; } }
		public virtual bool needTarget { get { return true; } }
		public virtual NPCType needTargetClass { get { return NPCType.any; } }
		public virtual int setMin { get { return 0; } }
		public virtual int setMax { get { return 0; } }
		public virtual string settingsText { get { return ""; } }
		public virtual int casterDamage { get; protected set; }
		public virtual int targetDamage { get; protected set; }
		/// <summary>
		/// Half the cost rounded up, e.g. cost 5 gives 3 and cost 4 gives 2.
		/// </summary>
		public virtual int failureCost { get { return (cost+1) / 2; } }
		public virtual bool isPositive { get; protected set; }
		public virtual bool isSpawn { get; protected set; }
		public virtual int additionalModifier (Character target) { return 0; }
		public virtual int setting { get; set; }
		public abstract void applyEffect (SkillRoll res, Character chara);

		//the actual caluclated cost for this use, eventually with the mastery bonus applied
		public virtual int cost { get; protected set;}

		//internal caluclated cost ignoring the mastery bonus
		public virtual int effectiveCost { get; protected set;}

		public virtual Character caster { get; set; }
		protected int sk;

		/// <summary>
		/// Logs text to the dice log.
		/// </summary>
		/// <param name='txt'>
		/// The Text to write to the Dicelog
		/// </param>
		protected void logDice (string txt)
		{
			MCPIF.LogDiceroll(txt, ConsoleLogType.magic);
		}

		/// <summary>
		/// Costs the full cost and gives the target the named durable effect with its modifier mod
		/// set to the spell's rest points, at least 1.
		/// </summary>
		protected void addBonusEffect (SkillRoll res, Character chara, string effect, string mod)
		{
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", GetType().Name, chara.shortname, bonus, res.restskill));
			chara.addDurableEffect(effect).effects[mod] = bonus;
		}

	}

	/// <summary>
	/// Base for effects that conjure a battle character; isSpawn is always true here.
	/// </summary>
	public abstract class BaseMagicEffectSpawn : BaseMagicEffect
	{
		public BattleCharacter  spawn;
		public string conjuresetting = "";
		public BaseMagicEffectSpawn (int skill, Character _caster) : base (skill, _caster)
		{
			isSpawn = true;
		}

		/// <summary>
		/// Conjures the monster named by conjuresetting (its id), else monsterid, beside the target
		/// on the caster's side of the running battle.
		/// </summary>
		protected void conjure (Character target, int monsterid)
		{
			int id;
			if (!int.TryParse (conjuresetting, out id))
				id = monsterid;
			logDice (string.Format ("Conjuring monster {0} beside {1}", id, target.shortname));
			spawn = MCPIF.cp.bs.spawnNewMonster (id, target.bc.position, caster.bc.teamnpc, true);
		}
	}
}
