/*
 * A battle character backed by an NPCDefinition from the shared repo. Setting monsterid looks the
 * definition up. initMonster then copies fixed stats, rolls the random ones, fills current AE and
 * LE, picks a starting attack type and applies spawn effects. The definition must be set before
 * initMonster or any member that reads monster. Spell and weapon checks roll against the
 * character's attributes and write the outcome to the dice log.
 */
using UnityEngine;

namespace PRIVIVAN.Model {
	public class NonPlayerCharacter : Character {

		public int ammoshoot { get; set; }
		public int ammothrow { get; set; }

		protected NPCDefinition monster;
		private bool isDebugNPC;
		private const int debugHealth = 1;
		private const int debugAE = 0;
		public cAttackType currentWeapon;

		public int monsterid {
			get {
				return monster.monsterid;
			}
			// An id missing from the repo is ignored, leaving the previous definition, or null, in
			// place.
			set {
				NPCDefinition m;
				if (NPCDefinition.repo.TryGetValue (value, out m))
					monster = m;
			}
		}

		public bool IsDebugNPC {
			get { return isDebugNPC; }
			set { isDebugNPC = value; }
		}

		/// <summary>
		/// The name comes from the localization key "monster_{id}_sin"; the setter discards any
		/// value.
		/// </summary>
		public override string shortname {
			get {
				return CraftyLocalization.instance.Get(string.Format("monster_{0}_sin", monsterid));
			}
			set {
			}
		}

		/// <summary>
		/// Melee falls back to unarmed; every other type, including unarmed, switches to melee.
		/// </summary>
		public void destroyWeapon()
		{
			if (currentWeapon == cAttackType.melee)
				currentWeapon = cAttackType.unarmed;
			else
				currentWeapon = cAttackType.melee;
		}


		public override int battleStance {
			get { return 2; }
			set {}
		}

		/// <summary>
		/// Unarmed uses the weapon damage of item 0 plus its KK modifier, or 1W6 if that item is
		/// not a weapon. Ranged and throwing use dshot and dthrow. Melee and any other type use
		/// datk1 when atk is 1 and datk2 otherwise.
		/// </summary>
		public Dice getCurrentDamage(int atk = 1)
		{
			if (currentWeapon == cAttackType.unarmed) {
				// wir laden eine Fauste aus dem Repo (Schlag als Waffe)
				Item i = new Item(0);
				Dice d;
				if (i.baseitem is WeaponDefinition) {
					WeaponDefinition w = i.baseitem as WeaponDefinition;
					d = new Dice(w.damage);
					d.modifier += w.kkmod(attr("KK"));
		
				} else
				{
					d = new Dice("1W6");
				}
				return d;

			} else if (currentWeapon == cAttackType.melee) {
				if (atk == 1)
					return new Dice(def.datk1);
				else
					return new Dice(def.datk2);

			} else if (currentWeapon == cAttackType.ranged) {
				return new Dice(def.dshot);

			} else if (currentWeapon == cAttackType.throwing) {
				return new Dice(def.dthrow);

			} else 	{
				if (atk == 1)
					return new Dice(def.datk1);
				else
					return new Dice(def.datk2);
			}
		}

		public int escapeat {
			get {
				return monster.escapeat;
			}
		}

		public NPCType MonsterClass {
			get {
				return monster.npcclass;
			}
		}

		public NPCDefinition def {
			get {
				return monster;
			}
		}

		/// <summary>
		/// Loads the Monster Stats
		/// </summary> 
		public void initMonster() {
			
			// Fixed values are applied before rolled ones, so a key present in both ends with the
			// rolled value.
			foreach (string key in monster.fixedAttribs.Keys) {
				if (attribs.ContainsKey (key)) {
					attribs [key].val = monster.fixedAttribs [key];
				} else {
					Debug.LogWarning ("fixed Key " + key + " not found in Attribs");
				}
			}
			foreach (string key in monster.rolledAttribs.Keys) {
				if (attribs.ContainsKey (key)) {
					attribs [key].val = monster.rolledAttribs [key].roll ();
				} else {
					Debug.LogWarning ("rolled Key " + key + " not found in Attribs");
				}
			}
			// A monster without FK gets it seeded from its AT value.
			if (!attribs.ContainsKey ("FK")) {
				attribs.Add ("FK", new Attribute (attribs ["AT"].val));
			}

			// Current AE and LE start at their maximums. A debug NPC is then overridden to 0 AE
			// and 1 LE.
			attribs ["cAE"].val = attribs ["AE"].val;
			attribs ["cLE"].val = attribs ["LE"].val;
			if (IsDebugNPC) {
				attribs ["cAE"].val = debugAE;
				attribs ["cLE"].val = debugHealth;
			}

			ammoshoot = monster.numshot;
			ammothrow = monster.numthrow;

			// Priority order: ranged if there are shots, then throwing, then magic when AE is
			// above 0, else melee.
			if (ammoshoot > 0)
				currentWeapon = cAttackType.ranged;
			else if (ammothrow > 0)
				currentWeapon = cAttackType.throwing;
			else if (canDoMagic)
				currentWeapon = cAttackType.magic;
			else
				currentWeapon = cAttackType.melee;

			foreach (string eff in monster.effectOnSpawn) {
				addDurableEffect (eff);
			}
		}

		public NonPlayerCharacter() : base(false) {
		}

		/// <summary>
		/// Checks the spell. 
		/// </summary>
		/// <returns>The spell.</returns>
		/// <param name="which">Which spell should be checked</param>
		/// <param name="mod">optional modifiere, e.g. caused by the place or whatever</param>
		public override Dice.SkillRoll checkSpell (string which, int mod = 0, int adddata = 0, int forcecost = 0, bool forcefailure = false) {

			Dice.SkillRoll r = new Dice.SkillRoll();
			MagicSkill m;


			//get the info of the spell
			if (!GlobalSettings.magic.getClass (monster.mclass).TryGetValue (which, out m)) {
				MCPIF.LogDiceroll (string.Format ("NPCCheckSpell: {0} didn't find skill {1}, autofail", shortname, which), ConsoleLogType.warning);
				r.res = Dice.RollResult.autofailure;
				return r;
			}

			// get the actual cost of the spell..
			var effcost = m.calculateCost (getEffect("spellcostmod"));

			//Check how much AE the player has.
			if (attr("cAE") < effcost)
            {
				MCPIF.LogDiceroll (string.Format ("NPCCheckSpell: {0} didn't have enough AE, needed {1}, got {2}, autofail", shortname, effcost, attr("cAE")), ConsoleLogType.warning);
				r.res = Dice.RollResult.autofailure;
				return r;
			}

			// Assign the different attributes to local variables
			string a1n = m.type.attrib1;
			string a2n = m.type.attrib2;
			string a3n = m.type.attrib3;
			int a1 = attr(a1n);
			int a2 = attr(a2n);
			int a3 = attr(a3n);

			//get the skill
			int skill = m.val;

            //local calculate the modifier
            int wholemod = mod;

			r = Dice.rollSkill (a1, a2, a3, skill, wholemod);

			// The format "+#;-#;" yields "+3" or "-2", and an empty string for zero.
			string SignedMod = wholemod.ToString ("+#;-#;");
			string num = skill.ToString ();
			string logtxt = string.Format ("NPC {0} check Spell {1}{8} (Value {9}) ({2}/{3}/{4}, {5}/{6}/{7}, Checkmod {10:+#;-#;}: ",
				shortname, which, a1n, a2n, a3n, a1, a2, a3, SignedMod, num, mod);
			logtxt += string.Format ("{0}/{1}/{2} = {3}", r.r1, r.r2, r.r3, r.res.ToString ());



			//if not successful, determine the AE loss
			if (!r.isSuccess || forcefailure)
			{
				
				if (r.isSuccess) { //set to failure for forcefailure to let the spell-class know
					r.res = Dice.RollResult.failure;
					logtxt += ", forced failure";
				}
				logtxt += m.fail(r, this, (forcecost + 1) / 2);
				
			}
			MCPIF.LogDiceroll (logtxt, ConsoleLogType.magic);

			return r;
		}

		public override Dice.SingleRoll checkWeapon(string which, int mod = 0, bool checkat= true)
		{
			int target = 0;
			// "evade" rolls against evadeTarget; any other name rolls against the attribute of
			// that name.
			if (which != "evade")
				target = attr (which);
			else
				target = evadeTarget;

			Dice.SingleRoll r = Dice.rollBattle (target, mod);
			string modstring = "";

			// Zero gives an empty modifier text, so the log shows, for example, "AT+2", "AT-1" or
			// "AT".
			if (mod > 0)
				modstring = "+" + mod.ToString ();
			else if (mod < 0)
				modstring = mod.ToString ();

			string logtxt = string.Format ("NPC {0} check Single {1}{2} ({3}): ", 
				shortname, which, modstring, target);
			logtxt += string.Format ("{0} (Confirm: {1}) = {2}", r.roll, r.confirm, r.res.ToString ());
			MCPIF.LogDiceroll (logtxt, ConsoleLogType.general);
			return r;
		}

		public override bool canDoMagic {
			get {
				// Magic ability depends on maximum AE, not current AE, so a drained caster still
				// counts as able.
				return attr ("AE") > 0;
			}
		}

		public override string battleCharResource {
			get {
				// For "orc", each read picks one of the two resources at random, so repeated reads
				// can differ.
				if (monster.monsterchar == "orc") {
					string[] monsters = new string[] { "orc_avg_accessory", "skeleton_accessory" };
					return monsters [Random.Range (0, monsters.Length)];
				}
				return monster.monsterchar;
			}
		}
	}
}
