using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A lasting effect on a character (sickness, poison, blessing, curse, spell, battle stance,
	/// hunger, dying, ...): the live copy of a template from repo. Its mods are the effects the
	/// character sums; it starts at the current game time (the battle round for a battle effect)
	/// and lasts the template's duration in days (battle rounds), -1 for ever.
	/// What is saved is the name, start, duration, mods and the last interval; the rest is the
	/// template's, found again by name.
	/// </summary>
	public class DurableEffect : Effect, ISaveLoad
	{
		public static Dictionary<string, DurableEffectBase> repo;

		[XmlIgnore]
		public Character pc;

		/// <summary>When the effect last dealt its interval damage.</summary>
		public float lastInterval;

		string _intname;
		DurableEffectBase _template;

		public DurableEffect() { }

		/// <exception cref="RPGException">No effect of that name is defined.</exception>
		public DurableEffect(string intname, Character pc)
		{
			this.intname = intname;
			this.pc = pc;
			mods = copy(template.mods);
			effectStart = now;
			effectDuration = template.duration;
			lastInterval = effectStart;
		}

		public DurableEffect(DurableEffect other)
		{
			intname = other.intname;
			pc = other.pc;
			mods = copy(other.mods);
			effectStart = other.effectStart;
			effectDuration = other.effectDuration;
			lastInterval = other.lastInterval;
		}

		static SerializableStringDictionary<int> copy(SerializableStringDictionary<int> from)
		{
			var to = new SerializableStringDictionary<int>();
			foreach (var m in from)
				to.Add(m.Key, m.Value);
			return to;
		}

		public override string intname
		{
			get { return _intname; }
			set { _intname = value; _template = null; }
		}

		DurableEffectBase template
		{
			get
			{
				if (_template == null && (repo == null || !repo.TryGetValue(_intname ?? "", out _template)))
					throw new RPGException("Unknown effect " + _intname, new object[] { _intname });
				return _template;
			}
		}

		public override SerializableStringDictionary<int> effects { get { return mods; } }

		public override bool TryGetEffect(string name, out int value)
		{
			return mods.TryGetValue(name, out value);
		}

		public DurableEffectBase.Type type { get { return template.type; } }
		public string group { get { return template.group; } }
		public Dice damage { get { return template.damage; } }
		public Damagetype damagetype { get { return template.damagetype; } }
		public bool isunique { get { return template.unique; } }
		public bool iscommon { get { return template.commonsick; } }
		public bool isBattleEffect { get { return template.isBattleEffect; } }
		public bool hidden { get { return template.hidden; } }
		public bool cantact { get { return template.cantact; } }
		public bool cantmove { get { return template.cantmove; } }
		public bool cantregen { get { return template.cantregen; } }
		public bool needcarry { get { return template.needcarry; } }
		public string followup { get { return template.followup; } }
		public bool followupunique { get { return repo.ContainsKey(followup) && repo[followup].unique; } }
		public bool followupAfterSleep { get { return template.followupAfterSleep; } }
		public string afterSleepMessage { get { return template.afterSleepMessage; } }

		/// <summary>
		/// The template's damage is dealt again every "interval" (its mod: hours, battle rounds
		/// for a battle effect).
		/// </summary>
		public bool hasIntervals { get { return intervalLength > 0 && damage.rangeU > 0; } }

		float intervalLength
		{
			get
			{
				int i;
				if (!mods.TryGetValue("interval", out i))
					return 0;
				return isBattleEffect ? i : i / 24f;
			}
		}

		float now
		{
			get
			{
				if (isBattleEffect)
					return MCPIF.cp != null && MCPIF.cp.bs != null ? MCPIF.cp.bs.round : 0;
				return MCPIF.currentTime;
			}
		}

		/// <summary>
		/// An effect that hands on to its follow-up after sleep stays until then.
		/// </summary>
		public bool dontRemoveOnExpire()
		{
			return followupAfterSleep && !string.IsNullOrEmpty(followup);
		}

		/// <summary>
		/// Deals the damage of every interval that has passed since the last one. Intervals are
		/// counted from the start, so a float clock's rounding neither adds nor drops one.
		/// </summary>
		public void executeIntervals()
		{
			float step = intervalLength;
			float end = effectDuration == -1 ? now : System.Math.Min(now, effectStart + effectDuration);
			int done = (int)System.Math.Round((lastInterval - effectStart) / step);
			int due = (int)((end - effectStart) / step + 0.001f);
			while (pc != null && !pc.isDead && done < due)
			{
				done++;
				lastInterval = effectStart + done * step;
				pc.dealDamage(intname, damage, damagetype, true);
			}
		}

		public void OnAdd()
		{
			lastInterval = effectStart;
			MCPIF.needCharacterUpdate();
		}

		public void OnRemove(bool expired)
		{
			MCPIF.needCharacterUpdate();
		}

		public void doSave() { }

		/// <summary>
		/// Checks that the saved name still names an effect.
		/// </summary>
		public void doLoad()
		{
			var t = template;
		}
	}
}
