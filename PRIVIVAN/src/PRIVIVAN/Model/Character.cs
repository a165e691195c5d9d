using System.Collections.Generic;
using System;
using UnityEngine;
using System.Xml.Serialization;
using System.Linq;

namespace PRIVIVAN.Model {
	/// <summary>
	/// Fundament Basisklasse für alle Charaktere
	/// </summary>
	public abstract class Character : ISaveLoad {

		/// <summary>
		/// alle InstanzEigenschaften eines Charakters
		/// </summary>
		public SerializableStringDictionary<Attribute> attribs;

		/// <summary>
		/// aktuelle Effekt derzeit auf diesem Charakter
		/// </summary>
		[XmlIgnore]
		public List<Effect> effect;

		[XmlArray("durableEffect")]
		public List<DurableEffect> durableEffectStore;

		/// <summary>
		///  aktuelle BattleCharacter, kann (aber muss) null sein
		/// </summary>
		[XmlIgnore]
		public BattleCharacter bc = null;

		public abstract string shortname { get; set; }

		#region Methoden

		/// <summary>
		/// The live effect list is marked XmlIgnore, so only durable effects are written out, by
		/// copying them into durableEffectStore before saving. Effects of any other kind are not
		/// saved.
		/// </summary>
		public virtual void doSave()
		{
			this.durableEffectStore = this.durableEffect;
		}
		
		/// <summary>
		/// Puts the loaded durable effects back into the live list through the durableEffect
		/// setter. Any durable effects already in the list are replaced.
		/// </summary>
		public virtual void doLoad()
		{
			this.durableEffect = this.durableEffectStore;
		}
		
		/// <summary>
		/// With skipinit the attribute table stays empty, so attr() returns only effect sums and
		/// checkAttribute throws until attributes are filled in.
		/// </summary>
		public Character(bool skipinit = false)
		{
			effect = new List<Effect>();
			attribs = new SerializableStringDictionary<Attribute>();
			bc = null;
			battleStance = 2;
			if (!skipinit)
				initbase();
		}

		protected void initbase()
		{
			attribs.Add("Level", new Attribute(1));
			attribs["LE"] = new Attribute(20); // Lebensenergie absolut und
			attribs["cLE"] = new Attribute(20);
			attribs["AE"] = new Attribute(); // Astralenergie absolut und
			attribs["cAE"] = new Attribute();
			attribs ["MR"] = new Attribute ();
			attribs ["RS"] = new Attribute (); // Rüstungsschutz
			attribs ["BP"] = new Attribute (8); // Behinderungs-Parameter
			attribs ["BE"] = new Attribute (0); // Be-lastung durch Ausrüstung
			attribs["AT"] = new Attribute(10); // Attack
			attribs["PA"] = new Attribute(10); // Parry
			attribs["FK"] = new Attribute (10); // FernKampfwert
			attribs["ini"] = new Attribute(0); // Ini-Bonus
			attribs.Add("MU", new Attribute(8));
			attribs.Add("KL", new Attribute(8));
			attribs.Add("CH", new Attribute(8));
			attribs.Add("FF", new Attribute(8));
			attribs.Add("GE", new Attribute(8));
			attribs.Add("IN", new Attribute(8));
			attribs.Add("KK", new Attribute(8));
		}

		/// <summary>
		/// Kompatibilitätsrückschritt.
		/// Gibt Basiswert + Effektwert eines Charaktereinschaft zurück
		/// </summary>
		/// <returns>int: Full Characterattribute</returns>
		/// <param name="key">Attributename</param>
		/// <param name="baserequired">If set to <c>true</c> key must exist (internal check). Note: effects might still return 0.</param>
		public int attr(string key, bool baserequired = false)
		{
			// A missing base attribute counts as 0, so the result is then the effect sum alone,
			// unless baserequired makes it throw.
			Attribute a = null;
			int tmp = 0;
			if (!attribs.TryGetValue(key, out a)) {
				if (baserequired)
					throw new NotSupportedException("Unknown Character Attribute " + key);
			} else
				tmp = a.val;

			int modi = getEffect (key);
			return tmp + modi;
		}

		public int level
		{
			get
			{
				if (this.attribs.ContainsKey("Level"))
					return this.attribs["Level"].val;
				else
					// Kompatibilitätsrückschritt. Keine Ahnung, warum das hier überhaupt geschieht
					return 1;
			}
		}

		public virtual int evadeTarget
		{
			get
			{
				// Armour above 3 lowers the evade target point for point, and the result never
				// drops below 1. Example: PA 10, RS 5 gives 10 - 2 = 8.
				return Mathf.Max (1, attr ("PA") - Mathf.Max (0, attr ("RS") - 3));
			}
		}

		public virtual int battleStance { get; set; }

		public virtual bool isDead
		{
			get
			{
				// This uses attr(), so effects on cLE count too. A character counts as dead at 0
				// or below, even though dealDamage only calls die() at the kill mark.
				return this.attr("cLE") <= 0;
			}
		}

		private List<DurableEffect> killlist = new List<DurableEffect>(3); // meistens wird Time Delay Spells auslaufen, maximal 3, also schon anfänglich Array mit 3 Plätzen

		/// <summary>
		/// Generiert eine skillprobe gegen einen Featurecheck.
		/// Resultat des Rolls wird geloggt
		/// </summary>
		/// <param name="which">Featurename</param>
		/// <param name="mod">Modifikation</param>
		public Dice.SingleRoll checkAttribute(string which, int mod = 0)
		{
			Attribute a = null;
			// Only the base attribute has to exist. The value rolled against is base plus effects.
			if (!attribs.TryGetValue (which, out a))
				throw new System.NotSupportedException ("Unknown Attribute " + which + " when trying to check against " + mod);
			Dice.SingleRoll ret = Dice.rollAttribute (attr (which), mod);
			String desc = shortname + " check " + which;
			if (mod > 0) {
				desc = desc + "+" + mod.ToString ();
			} else if (mod < 0) {
				desc = desc +  mod.ToString ();
			}
			desc = desc + " (" + attr (which) + ") roll " + ret.roll.ToString () + " = " + ret.res.ToString ();
			MCPIF.LogDiceroll (desc, ConsoleLogType.skill);
			return ret;
		}

		/// <summary>
		/// Generiert eine Spellprobe gegen einen Spell. <see cref="checkAttribute"/>
		/// </summary>
		/// <returns>The spell.</returns>
		/// <param name="which">Which spell.</param>
		/// <param name="mod">Mod.</param>
		/// <param name="adddata">Optional Additional Data given to RollMagic(),
		/// which then forwards that data to the applyspell hooks. You can use that to give unforseen information
		/// like the specific difference for protectiv schild</param>
		/// <param name="forcecost">Optional Force AE Cost</param>
		/// <param name="forcefailure">Optional Force Failure.
		/// If set to <c>true</c> force failure.</param>
		public abstract Dice.SkillRoll checkSpell(string which, int mod, int adddata, int forcecost, bool forcefailure);

		/// <summary>
		/// generiert eine Waffenprobe gegen einen Feature. <see cref="checkAttribute"/>
		/// </summary>
		/// <returns>The weapon.</returns>
		/// <param name="which">Which.</param>
		/// <param name="mod">Mod.</param>
		public abstract Dice.SingleRoll checkWeapon(string which, int mod, bool checkat);

		public abstract bool canDoMagic { get; }

		/// <summary>
		/// Innerhalb des Kampfes, welchen kampfbereiten Charakter wir im Kampf benutzen
		/// Actually an abstract getter. Used for Portrait Resource for Players. (NPCs are non-battleready, have been since their kdf-Declaration)
		/// </summary>
		public abstract string battleCharResource { get; }

		/// <summary>
		/// Kämpfe um die Initiative, aber ohne die Situationsspezifischen Infos, also Reach usw.
		/// Im Gegensatz dazu muss Initiative für Melee sowie Missile noch speziel für den Kampf berechnet werden,
		/// z.B. bei Reichweite oder bei Zaubern und Ready Actions, ja sogar bei Controlled Strained Actions. Outside des Battleforms sollten wir damit leben können.
		/// </summary>
		public virtual int initiativeBase
		{
			get
			{
				// Example: MU 8, IN 8, GE 8 gives (16 + 8 + 8) / 5 = 6.4, rounded to 6, minus BE.
				return Mathf.RoundToInt ((attr ("MU")*2 + attr ("IN") + attr ("GE"))/5f) - attr ("BE");
			}
		}

		/// <summary>
		/// Rolls the dice once and passes the result to the integer overload, so every rule below
		/// applies to the rolled number.
		/// </summary>
		public int dealDamage (string reason, Dice amount, Damagetype tp = Damagetype.physical, bool mandatory = false)
		{
			int finalamount = amount.roll();
			return dealDamage (reason, finalamount, tp, mandatory);
		}

		/// <summary>
		/// Add Life Charge by delta, max limited by LE, amongst othe docheck may create DurableEffects
		/// </summary>
		/// <param name="delta">Delta.</param>
		public void healDamage(int delta, bool healattempt = true, bool logconsole = false)
		{
			// gegen tote kann keiner was ausrichten
			if (this.isDead) {
				MCPIF.LogDiceroll(this.shortname + " is dead and cannot be healed", ConsoleLogType.general);
				return;
			}
			// Reads the raw base value so that effect modifiers are never written back into cLE.
			int oldcLE = this.attribs ["cLE"].val;
			int newcLE = oldcLE + delta;
			// Healing is capped at LE including effects. Example: LE 20, cLE 17, delta 5 makes
			// delta 3 and cLE 20.
			if (newcLE > this.attr ("LE"))
				delta = this.attr ("LE") - oldcLE;
			newcLE = oldcLE + delta;
			if (logconsole)
				MCPIF.LogDiceroll(string.Format("{0} regenerates {1} LE", this.shortname, delta), ConsoleLogType.general);
			this.attribs ["cLE"].val = newcLE;
			// versuche, wundfieber zu machen
			// unkonk machen oder entfernen
			if (healattempt) {
				// If "healattempt" cannot be added (a null return), the method returns here. The
				// wound fever, dying and unconscious updates below are then skipped.
				DurableEffect de = this.addDurableEffect ("healattempt", true);
				if (de == null)
					return;
				de.effects ["currentle"] = newcLE;
			}

			// in jedem fall entfernen wenn geheilt wurde und selber nicht am sterben
			if (healattempt || delta >= 5)
				this.removeDurableEffect ("wundfieber_infection", true);

			// Any positive LE ends dying. Below 5 the character stays unconscious, and at 5 or
			// more that effect is removed.
			if (newcLE > 0)
				this.removeDurableEffect ("dying", true);

			if (newcLE >= 5)
				this.removeDurableEffect ("unconscious", true);
			else if (newcLE > 0)
				this.addDurableEffect ("unconscious", true);
		}

		/// <summary>
		/// Add DurableEffect to Character. Might return null if
		/// a) signet Block is active, prevents healing effects
		/// </summary>
		/// <param name="intname">Intname</param>
		/// <param name="unique">unique erzwingen = true</param>
		public virtual DurableEffect addDurableEffect (string intname, bool isunique = false)
		{
			// Only "dead" may be added to a dead character. This is what lets die() mark the
			// character after clearing its effects.
			if (isDead && intname != "dead")
			{
				MCPIF.LogDiceroll ("Trying to add Effect " + intname + " to dead character " + this.shortname, ConsoleLogType.general);
				return null;
			}
			DurableEffect de = new DurableEffect (intname, this);
			if (de.type == DurableEffectBase.Type.sickness)
			{
				// When difficulty settings or an immunity block an effect, the new effect is
				// returned but never joins the list. Callers get a non-null object that has no
				// effect on the character.
				if ((de.iscommon && (! MCPIF.diff.CommonSickness)) || ((!de.iscommon) && (!MCPIF.diff.UncommonSickness)))
				{
					UnityEngine.Debug.Log ("NOT Adding Sickness " + intname + " because difficulty Setting prevents it");
					sanitycheck ();
					return de;
				}
			}

			if (0 < this.getEffect ("immuneto" + de.type.ToString ()))
			{
				MCPIF.LogDiceroll (string.Format ("Player {0} is immune to Effects of type {1}, adding effect prevented", shortname, de.type), ConsoleLogType.general);
				sanitycheck ();
				return de;
			}

			// unique prüfen, wenn gewünscht && exisitert schon -> ausgeben
			if (isunique || de.isunique)
				foreach (DurableEffect dex in this.durableEffect)
					if (dex.intname == intname) {
					sanitycheck ();
					return dex;
				}

			// gruppe existiert schon -> existierende effekte entfernen
			if (!String.IsNullOrEmpty(de.group))
				for (int i = 0; i < this.effect.Count; ++i) {
					if ((this.effect [i] is DurableEffect) && ((this.effect [i] as DurableEffect).group == de.group)) {
						this.effect.RemoveAt (i);
						--i;
					}
				}
			
			// The effect's own damage is dealt as mandatory before the effect is in the list. So
			// it can kill or knock out the character while the effect is still being added.
			int finalI = de.damage.roll ();
			if (finalI > 0)
				this.dealDamage ("addDurableEffect " + intname, finalI, de.damagetype, true);
			de.pc = this;
			this.effect.Add (de);
			de.OnAdd ();

			// Effect durations are kept in days outside battle, so the log multiplies by 24 to
			// show hours. Battle effects are counted in rounds.
			MCPIF.LogDiceroll (String.Format ("{0} add Effect {1} (Duration {2}{3})", shortname, intname,
				de.isBattleEffect ? de.effectDuration : de.effectDuration * 24f, de.isBattleEffect ? " BattleRounds" : " Hours"), ConsoleLogType.effect);
			sanitycheck ();
			return de;
		}

		/// <summary>
		/// You may want to override this, see PlayerCharacter.sanitycheck()
		/// </summary>
		public virtual void sanitycheck()
		{
		}

		public virtual void removeDurableEffect(string intname, bool removeall = true)
		{
			int i = 0;
			bool changedany = false;
			// After a RemoveAt the next element moves into index i, so the loop continues without
			// incrementing.
			while (i < this.effect.Count) {
				if (this.effect [i] is DurableEffect) {
					DurableEffect de = this.effect [i] as DurableEffect;
					if (de.intname == intname) {
						changedany = true;
						de.OnRemove (false);
						this.effect.RemoveAt (i);
						if (removeall)
							continue;
						else
							break;
					}
				}
				++i;
			}
			if (changedany)
				sanitycheck ();
		}

		/// <summary>
		/// Removes every durable effect that carries the modifier key, whatever its value, and
		/// returns how many were removed.
		/// </summary>
		public virtual int removeDurableEffectWithMod(string modname, bool removeall = true)
		{
			int i = 0;
			int removecnt = 0;
			while (i < this.effect.Count) {
				if (this.effect [i] is DurableEffect) {
					DurableEffect de = this.effect [i] as DurableEffect;
					if (de.effects.ContainsKey(modname))
					{
						++ removecnt;
						de.OnRemove (false);
						this.effect.RemoveAt (i);
						if (removeall)
							continue;
						else
							break;
					}
				}
				++i;
			}
			if (removecnt > 0)
				sanitycheck ();
			return removecnt;
		}

		public virtual bool hasDurableEffect(string which)
		{
			foreach (Effect e in this.effect)
				if ((e is DurableEffect) && ((e as DurableEffect).intname == which))
					return true;
			return false;
		}

		/// <summary>
		/// returns durableEffects of a Player. just for the sake of completeness, because existing effect enumeration can't return DurableEffects specifically
		/// </summary>
		[XmlIgnore]
		public List<DurableEffect> durableEffect {
			// Returns a new list. Adding to it or removing from it leaves the character's effects
			// unchanged, so use the setter or the add and remove methods instead.
			get {
				List<DurableEffect> l = new List<DurableEffect> ();
				foreach (Effect e in this.effect)
					if (e is DurableEffect)
						l.Add (e as DurableEffect);
				return l;
			}
			set {
				// remove existing durable effects from effect
				for (int i = 0; i < this.effect.Count; )
					if (this.effect [i] is DurableEffect)
						this.effect.RemoveAt (i);
					else
						i++;
				// add new set of effects.
				foreach(DurableEffect de in value)
					this.effect.Add (de);
			}
		}

		public virtual bool hasDurableEffectOfType(DurableEffectBase.Type type)
		{
			foreach (Effect e in this.effect)
				if ((e is DurableEffect) && ((e as DurableEffect).type == type))
					return true;
			return false;
		}

		/// <summary>
		/// A negative removecnt removes every effect of the type. A positive count stops after that
		/// many have been removed.
		/// </summary>
		public virtual int removeDurableEffectByType(DurableEffectBase.Type type, int removecnt = 1)
		{
			int i = 0;
			int didremove = 0;
			while (i < this.effect.Count) {
				if (this.effect [i] is DurableEffect) {
					DurableEffect de = this.effect [i] as DurableEffect;
					if (de.type == type) {
						de.OnRemove (false);
						this.effect.RemoveAt (i);
						didremove ++;
						if (removecnt < 0)
							continue;
						else {
							-- removecnt;
							if (removecnt <= 0)
								break;
							else
								continue;
						}
					}
				}
				++i;
			}
			if (didremove > 0)
				sanitycheck ();
			return didremove;
		}

		/// <summary>
		/// holt die Garantierte Anzahl an Effekten aus den Charaktereffekten ab. Glaube soll nicht gecached werden
		/// </summary>
		/// <param name="key">Schlüsselwort nach dem gesucht wird</param>
		/// <returns>Array der gefundenen Effekte. Werte größer Null bedeuten Stärker (besser), kleiner null bedeutet VSchwächer. Null wird nicht gelistet.</returns>
		public virtual int[] getEffectList(string key)
		{
			List<int> l = new List<int> ();

			int i;
			// Zero values are still listed here if an effect reports them, and the list follows
			// effect order.
			for (int x = 0; x < this.effect.Count; ++x) {
				if (this.effect [x].TryGetEffect (key, out i)) {
					l.Add (i);
				}
			}

			return l.ToArray ();
		}


		/// <summary>
		/// holt die Summe an Effekten aus den Charaktereffekten ab. Glaube soll nicht gecached werden
		/// </summary>
		/// <param name="key">Schlüsselwort nach dem gesucht wird</param>
		/// <returns>die Summe der Effekte</returns>
		public virtual int getEffect(string key)
		{
			int i;
			int sum = 0;
			for (int x = 0; x < this.effect.Count; ++x) {
				if (this.effect [x].TryGetEffect (key, out i)) {
					sum += i;
				}
			}
				return sum;
		}

		/// <summary>
		/// modifiziert einen LettersOnly Effekt, zur Not verändert es nur einen benötigt aber wenig Mühe um das zu implementieren
		/// </summary>
		/// <param name="key">Ziel</param>
		/// <param name="delta">Änderungswert</param>
		public virtual void modifyEffect(string key, int delta)
		{
			// Changes the key across effects in list order until delta is used up. Effects left
			// with no keys are removed after the loop, without OnRemove.
			List<Effect> l = new List<Effect>();
			for (int i = 0; i < this.effect.Count; ++i) {
				if (this.effect [i].effects.ContainsKey (key)) {
					int ees = this.effect [i].effects [key];
					// Same sign: the whole delta goes onto the first matching effect.
					if (delta * ees > 0) {
						// werte sind auf einer Ebene. Addieren ist einfach.
						this.effect [i].effects [key] += delta;
						break;
					} else if (Mathf.Abs(delta) <= Mathf.Abs(ees))
					{
						// negative delta abgeschwächt bis gleich, oder delta nur abschwächend für eins der Effekte
						this.effect [i].effects [key] += delta;
						if (this.effect [i].effects [key] == 0) {
							this.effect [i].effects.Remove (key);
							if (this.effect [i].effects.Count == 0)
								l.Add (this.effect [i]);
						}
						break;
					} else {
						// The delta is larger than this entry, so the entry is used up and the
						// rest carries on to the next one. Example: shields 3 and 4 with delta -5
						// give -2 after the first, then the second becomes 2.
						delta += ees;
						this.effect [i].effects.Remove (key);
						if (this.effect [i].effects.Count == 0)
							l.Add (this.effect [i]);
					}
				}
			}
			foreach (Effect e in l) {
				this.effect.Remove (e);
			}
			sanitycheck ();
		}

		/// <summary>
		/// call that if the Character did Aggression. May not return
		/// </summary>
		public virtual void removeAggressionEffects()
		{
			if (this.getEffect ("endsonaggression") > 0) {
				int i = this.removeDurableEffectWithMod ("endsonaggression", true);
				MCPIF.LogDiceroll (string.Format ("Removed {1} Effects on {0}, ends early because of aggression", this.shortname, i), ConsoleLogType.effect);
			}
		}

		/// <summary>
		/// call that if the Character recieved Friendly (PC/PC) Damage. May not return.
		/// </summary>
		public virtual void removeFriendlyAttackEffects()
		{
			if (this.getEffect ("endsonfriendlyattack") > 0) {
				int i = this.removeDurableEffectWithMod ("endsonfriendlyattack", true);
				MCPIF.LogDiceroll (string.Format ("Removed {1} Effects on {0}, ends early because of friendly damage", this.shortname, i), ConsoleLogType.effect);
			}
		}

		/// <summary>
		/// Fügt dem Charakter Schaden zu und setzt abhängig von der verbleibenden Lebensenergie die Zustandseffekte.
		/// </summary>
		/// <returns>The damage.</returns>
		/// <param name="reason">Reason.</param>
		/// <param name="finalamount">Amount.</param>
		/// <param name="tp">Tp.</param>
		/// <param name="mandatory">If damage is mandatory. If false, may be canceled due effect.</param>
		public virtual int dealDamage (string reason, int finalamount, Damagetype tp = Damagetype.physical, bool mandatory = false)
		{
			// immun gegen Schadenartenbezirk, ergo zunächst mal immun.
			if (this.getEffect ("immuneto" + tp.ToString ()) > 0) {
				// Immunity only zeroes the amount. Vulnerability and resistance still run, but
				// doubling or halving 0 stays 0.
				finalamount = 0;
				MCPIF.LogDiceroll (String.Format ("Player {0} is immune to damage type {1}", shortname, tp), ConsoleLogType.damage);
			}
				
			// verwundbar gegen einen Schadenstype: doppelter Schaden
			if (this.getEffect ("vulnerableto" + tp.ToString ()) > 0) {
				MCPIF.LogDiceroll (String.Format ("Player {0} is vulnerable to damage type {1}, damage {2} doubled to {3}", shortname, tp, finalamount, finalamount * 2), ConsoleLogType.damage);
				// Doubling comes before halving, and halving uses integer division. Example: 7
				// vulnerable and resistant gives 14, then 7. 7 resistant alone gives 3.
				finalamount *= 2;
			}
				
			// resistent gegen Schadenstype, später bzw hier? Typenunterscheidung für RS?
			if (this.getEffect ("resistantto" + tp.ToString ()) > 0) {
				MCPIF.LogDiceroll (String.Format ("Player {0} is resistent to damage type {1}, damage {2} halfed to {3}", shortname, tp, finalamount, finalamount / 2), ConsoleLogType.damage);
				finalamount /= 2;
			}
				
			// Schaden durchführen
			if (finalamount > 0) {
				if (tp == Damagetype.physical) {
					int rs = this.attr ("RS");
					// Physical damage is reduced by armour and never goes below 0. Example: 7
					// against RS 3 deals 4.
					int fa = Mathf.Max (0, finalamount - rs);
					this.attribs ["cLE"].val -= fa;
					MCPIF.LogDiceroll (String.Format ("Player {0} receives {1} - {2}RS = {3} physical Damage because of {4}", shortname, finalamount, rs, fa, reason), ConsoleLogType.damage);
					finalamount = fa;
				} else if (tp == Damagetype.magical) {
					// The shield value is the sum across all effects, and modifyEffect takes the
					// reduction from them in list order.
					int magicshield = this.getEffect ("magicshield");
					// kein magischer Schild
					if (magicshield == 0) {
						// desselben Schildes darf sich der Spieler jedoch ganz normal bedienen
						this.attribs ["cLE"].val -= finalamount;
					} else if (magicshield < finalamount) {
						// stärke ChargeEnergy reduzieren
						this.modifyEffect ("magicshield", -magicshield);
						int fa = Mathf.Max (0, finalamount - magicshield);
						this.attribs ["cLE"].val -= fa;
						MCPIF.LogDiceroll (String.Format ("Player {0} receives {1} - {2}Magic Shield = {3} magical Damage because of {4}", shortname, finalamount, magicshield, fa, reason), ConsoleLogType.damage);
					} else {
						// schild negiert schaden
						this.modifyEffect ("magicshield", -finalamount);
						magicshield -= finalamount;
						MCPIF.LogDiceroll (String.Format ("Player {0} negates {1} Damage with his Magic Shield (Strength {2} remaining) because of {3}", shortname, finalamount, magicshield, reason), ConsoleLogType.magic);
						finalamount = 0;
					}
				} else if (tp == Damagetype.fire) {
					// alternativer RüstungsSchutz FeuerBann
					int feuerbann = this.getEffect ("feuerbann");
					// Fire is reduced by RS first, then by a magic shield. Feuerbann cancels fire
					// completely and leaves the shield untouched.
					int magicshield = this.getEffect ("magicshield");
					if (feuerbann == 0) {
						int rs = this.attr ("RS");
						// wir nehmen RS erstmal raus, das muss extra aufgezeigt werden.
						int firedamage = Mathf.Max (0, finalamount - rs);
						// wie verhält sich das, wenn man einen magicshield hat und RS? wird er bemüht? haben wir auf "normal" eine Ausnahme gemacht?
						if (firedamage > 0 && magicshield > 0) {
							// also ein anderen magicShield, Feuerschlder gelten natürlich
							if (magicshield < firedamage) {
								this.modifyEffect ("magicshield", -magicshield);
								firedamage = Mathf.Max (0, firedamage - magicshield);
								MCPIF.LogDiceroll (String.Format ("Player {0} receives {1} - {5}RS - {2}Magic Shield = {3} magical Damage because of {4}", shortname, finalamount, magicshield, firedamage, reason, rs), ConsoleLogType.damage);
							} else {
								this.modifyEffect ("magicshield", -firedamage);
								magicshield -= firedamage;
								MCPIF.LogDiceroll (String.Format ("Player {0} negates {1} Damage ({4} - {5}RS) with his Magic Shield (Strength {2} remaining) because of {3}", shortname, firedamage, magicshield, reason, finalamount, rs), ConsoleLogType.magic);
								firedamage = 0;
							}
						}
						if (firedamage > 0) {
							this.attribs ["cLE"].val -= firedamage;
							if (rs > 0)
								MCPIF.LogDiceroll (String.Format ("Player {0} receives {1} - {2}RS = {3} fire Damage because of {4}", shortname, finalamount, rs, firedamage, reason), ConsoleLogType.damage);
							else
								MCPIF.LogDiceroll (String.Format ("{0} receives {1} {2} Damage because of {3}", shortname, finalamount, tp.ToString (), reason), ConsoleLogType.damage);
						}
						else if (magicshield == 0)
							MCPIF.LogDiceroll (String.Format ("Player {0} receives {1} - {2}RS = {3} fire Damage because of {4}", shortname, finalamount, rs, firedamage, reason), ConsoleLogType.damage);
						finalamount = firedamage;
					} else {
						// bis auf effektentfernung
						MCPIF.LogDiceroll (String.Format ("{0} negates {1} {2} fire Damage with his Firebane because of {3}", shortname, finalamount, tp.ToString (), reason), ConsoleLogType.magic);
						finalamount = 0;
						if (MCPIF.cp.inBattle && MCPIF.cp.bs != null)
							MCPIF.cp.bs.catkNoDamageReason = "firebane";
					}
				} else {
					// Any other damage type ignores armour and shields.
					this.attribs ["cLE"].val -= finalamount;
					MCPIF.LogDiceroll (String.Format ("{0} receives {1} {2} Damage (othertp) because of {3}", shortname, finalamount, tp.ToString (), reason), ConsoleLogType.damage);
				}

				// ausstehende effekte, die auf Schaden reagieren, entfernen
				if (this.getEffect ("endsondamage") > 0) {
					int i = this.removeDurableEffectWithMod ("endsondamage");
					MCPIF.LogDiceroll (String.Format ("Removed {1} Effects on {0}, ends early because of incoming Damage", this.shortname, i), ConsoleLogType.effect);
				}
			} else {
				MCPIF.LogDiceroll (String.Format ("{0} receives NO {1} Damage because of {2}, finalamount zero", shortname, tp.ToString (), reason), ConsoleLogType.damage);
			}

			bool isGrounded = false;
			// je nachdem, ob wir jetzt aus dem positiven in den negativen Bereich geraten sind: Effekte toggeln
			int cur = this.attr ("cLE");
			// Player characters die only at minus KK, and other characters at 0. Example: KK 12
			// makes cLE -12 death and cLE -5 dying.
			int killmark = 0;
			if (this is PlayerCharacter)
				killmark = -this.attr ("KK");
			if (cur <= killmark)
			{
				this.die ();
				isGrounded = true;
			}
			else if (cur < 0)
			{
				this.addDurableEffect ("dying", true);
				isGrounded = true;
			}
			else if (cur < 5 && this is PlayerCharacter)
			{
				this.addDurableEffect ("unconscious", true);
				isGrounded = true;
			}

			if (bc != null)
				bc.grounded = bc.grounded || isGrounded;

			return finalamount;
		}

		// markiert einen Charakter als tot, evtl sollen hier noch weitere Maßnahmen getroffen werden?
		public virtual void die()
		{
			// Clears all durable effects before adding "dead". Item effects stay.
			this.durableEffect = new List<DurableEffect>();
			this.addDurableEffect ("dead", true);
		}

		public virtual bool runEffectExpiration()
		{
			// Expired effects are collected first and removed after the scan, so the loop index
			// stays valid while intervals run.
			killlist.Clear ();
			DurableEffect de;
			int i = 0;
			while (i < this.effect.Count) {
				if (this.effect [i] is DurableEffect) {
					de = this.effect [i] as DurableEffect;
					// A duration of -1 never expires, though the effect's intervals still run.
					if (de.effectDuration != -1) {
						// In Battle: StartBattleRunde + Dauer = Zielbattlerunde; Wenn Zielbattlerunde < battleRound -> Anhalten
						if (de.isBattleEffect) {
							// Battle effects are always dropped outside battle.
							if (!MCPIF.cp.inBattle)
							{
								Debug.Log ("runEffExp " + shortname + ": Removing battle effect " + de.intname + ", not in battle");
								killlist.Add (de);
							} else if (Mathf.RoundToInt (de.effectStart + de.effectDuration) < MCPIF.cp.bs.round && !de.dontRemoveOnExpire ()) {
								Debug.Log (String.Format ("runEffExp{5}: Removing battle effect {0}, started in battleround {1}, duration {2}, current round {3}, so {4} < {3}", de.intname, de.effectStart, de.effectDuration, MCPIF.cp.bs.round, de.effectStart + de.effectDuration, shortname));
								killlist.Add (de);
							}
						} else if (de.effectStart + de.effectDuration < MCPIF.currentTime && !de.dontRemoveOnExpire()) {
							Debug.Log (String.Format ("runEffExp{5}: Removing nonbattle effect {0}, started at {1}, duration {2}, current time {3}, so {4} < {3}", de.intname, de.effectStart, de.effectDuration, MCPIF.currentTime, de.effectStart + de.effectDuration, shortname));
							killlist.Add (de);
						}
					}

					// Intervals run even on effects that were just marked as expired.
					if (de.hasIntervals)
						de.executeIntervals ();
				}
				i++;
			}
			foreach (DurableEffect de2 in killlist) {
				de = de2;
				de.OnRemove (true);
				// A follow-up effect is added only if it exists in the repository and the
				// character is alive. A battle effect's follow-up is skipped outside battle.
				if (de.followup != "" && DurableEffect.repo.ContainsKey(de.followup) && !this.isDead) {
					if (MCPIF.cp.inBattle || !de.isBattleEffect) {
						// we have a followup effect that is either nonbattle or inBattle, so add that followup
						Debug.Log (String.Format ("runEffExp {2}: Adding followup-Effect for {0}: {1}", de.intname , de.followup, shortname));
						this.addDurableEffect (de.followup, de.followupunique);
					} else {
						Debug.Log (String.Format ("runEffExp {1}: Removing durable effect {0}", de.intname, shortname));
					}
				} else {
					Debug.Log (String.Format ("runEffExp {1}: Removing durable effect {0}", de.intname, shortname));
				}
				// The effect is removed after its follow-up is added. A unique follow-up with the
				// same intname would therefore find the old instance and return it.
				this.effect.Remove (de);
			}
			
			if (killlist.Count > 0)
				sanitycheck ();
			
			// True if anything expired. sanitycheck has then already run once.
			return (killlist.Count > 0);
		}

		/// <summary>
		/// erfragt, ob der Charakter in diesem Zug ein bewusstes Verhalten ausüben kann
		/// </summary>
		/// <value><c>true</c> wenn er bewusst agieren kann, false wenn er sowas wie bewusstlos ist</value>
		public bool canAct
		{
			get
			{
				// A single durable effect with cantact blocks all deliberate action.
				foreach (DurableEffect de in this.durableEffect)
					if (de.cantact)
						return false;
				return true;
			}
		}

		public void dumpEffects()
		{
			string s = this.shortname + " Effects:\n";
			foreach (Effect e in this.effect) {
				s = s + "Effect " + e.intname + ": ";
				if (e is DurableEffect) {
					DurableEffect de = e as DurableEffect;
					s += String.Format ("Start {0}, Duration {1}, Type {2}, Battle {3}\n    ", de.effectStart, de.effectDuration, de.type.ToString (), de.isBattleEffect.ToString ());
				} else if (e is ItemEffect) {
					s = s + " " + e.ToString ();
				}
				foreach (String k in e.effects.Keys) {
					s = s + " [" + k + ": " + e.effects [k].ToString () + "] ";
				}
				s += "\n";
			}
			MCPIF.LogDiceroll (s, ConsoleLogType.general);
		}

		/// <summary>
		/// erlaubt die Basismodifikation von Items. Gerne erweitern.
		/// </summary>
		/// <param name="itme">der Itemeffekt über den zu gehen gilt</param>
		/// <param name="msg">wird über ref gesetzt, kann z.B. von der AggregatorItemEffect poweredByStr zugewiesen kriegen. darf unverändert bleiben. TypeSave!</param>
		/// <param name="addinfo">Wird von der AggregatorItemEffect mitgebracht, falls ein Effekt personenabhängig existiert solle er in addinfo auf der Person verankert werden</param>
		/// <returns>ob wir das verstehen konnten</returns>
		protected virtual bool applyItemEffect(ItemEffect itme, ref string msg, ItemEffect addinfo = null)
		{
			switch (itme.type) {
			case "modifyattr":
				// A cLE change goes through healDamage, so it is capped at LE and updates dying
				// and unconscious, without a heal attempt.
				if (attribs.ContainsKey (itme.which)) {
					// if it's increasing the current value
					if (itme.which == "cLE")
						healDamage (itme.mod, false, false);
					else {
						this.attribs [itme.which].val += itme.mod;
						// An attribute starting with "c" is a current value and is capped at its
						// maximum. Example: cAE is capped at attr("AE").
						if (itme.which.Substring (0, 1) == "c") {
							if (attribs.ContainsKey (itme.which.Substring (1)))
								attribs[itme.which].val = Mathf.Min(attribs [itme.which].val, attr (itme.which.Substring (1)));
							else
								Debug.LogWarning ("Failed to Max Item effect " + itme.type + " (" + itme.which + ") of item " + itme.ofitem.name + ", Attribute " + itme.which.Substring (1) + " not found");
						}
					}
				} else
					Debug.LogWarning ("Failed to apply Item effect " + itme.type + " of item " + itme.ofitem.name + ", Attribute " + itme.which + " not found");
				// True only means the effect type was recognised. A failed application is logged,
				// not reported.
				return true;
			case "addeffect":
				if (DurableEffect.repo.ContainsKey (itme.which))
					this.addDurableEffect(itme.which, itme.mod==1);
				else
					Debug.LogWarning ("Failed to apply Item effect " + itme.type + " of item " + itme.ofitem.name + ", DurableEffect " + itme.which + " not found");
				return true;
			case "removeeffect":
				if (DurableEffect.repo.ContainsKey (itme.which))
					this.removeDurableEffect(itme.which);
				else
					Debug.LogWarning ("Failed to remove Item effect " + itme.which + " of item " + itme.ofitem.name + ", DurableEffect not found");
				return true;
			case "removeeffecttype":
				// An unknown type name makes Enum.Parse throw, and that is logged here as a
				// warning.
				try
				{
					DurableEffectBase.Type foundType = (DurableEffectBase.Type)Enum.Parse(typeof(DurableEffectBase.Type), itme.which);
					// A mod of 0 or below removes every effect of that type.
					if (itme.mod > 0)
						removeDurableEffectByType(foundType, itme.mod);
					else
						removeDurableEffectByType(foundType, -1);
				}
				catch (Exception ex)
				{
					Debug.LogWarning("Failed to remove Item effects of type " + itme.which + " of item "+itme.ofitem.name + ", Exception " + ex.Message);
				}
				return true;
			}
			return false;
		}
		#endregion
	}

	#region CharacterClassLoader
	/// <summary>
	/// Klasse zum Laden der CharacterClasses. Macht nicht viel, nur strukturierung.
	/// </summary>
	public class CharacterClassLoader : AbstractSettingsLoader {
		protected override string DataFile {
			get {
				return "classdefinition.xml";
			}
		}
		protected override string RootNode {
			get {
				return "classdefinition";
			}
		}
		protected override void OnInitializeLoading() {
			CharacterClass.repo = new Dictionary<string, CharacterClass> (11);
		}
		protected override void OnLoadIncremental(ContentType contentType, System.Xml.XmlNode root, string fullFilePath) {
			System.Xml.XmlNodeList xnl = root.SelectNodes ("class");
			CharacterClass cha = null;
			foreach (System.Xml.XmlNode xn in xnl) {
				string cnid = XmlTools.tryGetChild (xn, "id", "", true);
				// A class id that is already loaded is merged with the new node, so later files
				// extend or override earlier ones instead of adding a duplicate.
				if (CharacterClass.repo.ContainsKey (cnid))
					CharacterClass.repo [cnid].Merge (xn);
				else {
					cha = new CharacterClass (xn);
					this.AddIncremental (CharacterClass.repo, cha.id, cha, contentType, fullFilePath);
				}
			}
		}
	}
	#endregion
}
