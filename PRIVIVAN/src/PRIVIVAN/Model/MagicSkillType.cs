/*
 * Describes one spell as read from an XML spell node, and builds the effect object that carries
 * the spell out when it is cast. The constructor first lets the SkillType base read the shared
 * skill fields. It then reads the casting attributes, the child elements and the school numbers.
 * Later, executor maps the spelleffect text to a concrete effect class and constructs it with the
 * effect skill value and the caster.
 */
using System;
using PRIVIVAN.Model.MagicEffect;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
	public class MagicSkillType : SkillType
	{
		public int[] schools;

		public string origin;
		public string cost;
		public int difficulty;
		public bool isbattle;
		public bool isnobattle;
		public bool ismelee;
		public int range;
		public bool rangezfw;
		public string spelleffect;
		public string visual;
		public int anim;
		public bool resistMR;
		public string magicsettings;


		public MagicSkillType(XmlNode nd) : base(nd)
		{
			// Missing attributes fall back to defaults: no origin, difficulty 0, and battle use,
			// non-battle use and MR resistance all off unless the attribute equals 1.
			origin = XmlTools.tryGetAttribute(nd.Attributes["origin"],"");
			difficulty = XmlTools.tryGetAttributeInt(nd.Attributes["difficulty"],0,false);
			isbattle = (XmlTools.tryGetAttributeInt(nd.Attributes["usebattle"],0,true) == 1);
			isnobattle = (XmlTools.tryGetAttributeInt(nd.Attributes["usenobattle"],0,true) == 1);
			
			// A range of zfw means the range comes from the skill value at cast time, and -1 is
			// stored. Otherwise a missing range defaults to 1.
			if (XmlTools.tryGetAttribute(nd.Attributes["range"],"")=="zfw") {
				range = -1;
				rangezfw=true;
			} else {
				range = XmlTools.tryGetAttributeInt(nd.Attributes["range"],1,true);
			}
			// Any range below 2 counts as melee, so range 1 is melee and range 2 is not. This also
			// covers the -1 stored for zfw ranges.
			ismelee = (range<2);
			resistMR = (XmlTools.tryGetAttributeInt(nd.Attributes["resistmr"],0,true) == 1);

			// Cost stays text so that calculateCost can parse it later. A spell without an effect
			// child gets -, which executor does not recognise and throws for.
			cost = XmlTools.tryGetChild(nd,"cost","0",true);
			spelleffect = XmlTools.tryGetChild(nd,"effect","-",true);
			visual = XmlTools.tryGetChild(nd,"visual","-",true);
			anim = XmlTools.tryGetChildInt(nd,"anim",2,true);
			magicsettings = XmlTools.tryGetChild(nd,"magicsettings","",true);

			//Schools der Kommunikationsmagie, werden hier als Attribute der Zauber, analog zu den Talenten behandelt
			XmlNodeList id = nd.SelectNodes("school");
			// The array is sized by the number of school nodes, but unparsable nodes are skipped,
			// which leaves zero entries at the end. With no school nodes, schools stays null.
			if (id.Count>0) {
				schools = new int[id.Count];
				int j=0;

				foreach (XmlNode i in id) {
					int k = XmlTools.tryGetInnertextInt(i,-1,false);
					if (k!=-1) {
						schools[j]=k;
						j++;
					}
				}
			}

		}
		
		/// <summary>
		/// Each call constructs a new effect object. Most names map straight to one class. The
		/// nested switch handles spawn effects, which also receive magicsettings as their conjure
		/// setting, and genericspawn additionally receives this spell type. Any other name throws
		/// RPGException.
		/// </summary>
		public BaseMagicEffect executor(int effSkillValue,Character caster)
		{
			switch(spelleffect) {
			case "adlerauge": return new MagicEffect.Adlerauge(effSkillValue,caster);
			case "analues": return new MagicEffect.Analues(effSkillValue,caster);
			case "arcano": return new MagicEffect.ArcanoPsychostabilis(effSkillValue,caster);
			case "armatrutz": return new MagicEffect.Armatrutz(effSkillValue,caster);
			case "attributo": return new MagicEffect.Attributo(effSkillValue,caster);
			case "axxeleratus": return new MagicEffect.Axxeleratus(effSkillValue,caster);
			case "balsam": return new MagicEffect.Balsam(effSkillValue,caster);
			case "bandundfessel": return new MagicEffect.BandundFessel(effSkillValue,caster);
			case "bannbaladin": return new MagicEffect.Bannbaladin(effSkillValue,caster);
			case "beherrschung": return new MagicEffect.BeherrschungBrechen(effSkillValue,caster);
			case "blitz": return new MagicEffect.Blitzdichfind(effSkillValue,caster);
			case "boeserblick": return new MagicEffect.BoeserBlick(effSkillValue,caster);
			case "feuerbann": return new MagicEffect.LeibdesFeuers(effSkillValue,caster);
			case "flimflam": return new MagicEffect.FlimFlam(effSkillValue,caster);
			case "fulminictus": return new MagicEffect.Fulminictus(effSkillValue,caster);
			case "eisenrost": return new MagicEffect.Eisenrost(effSkillValue,caster);
			case "gardianum": return new MagicEffect.Gardianum(effSkillValue,caster);
			case "grverwirrung": return new MagicEffect.GrVerwirrung(effSkillValue,caster);
			case "harmlos": return new MagicEffect.HarmloseGestalt(effSkillValue,caster);
			case "herrtierreich": return new MagicEffect.HerrTierreich(effSkillValue,caster);
			case "hexenspeichel": return new MagicEffect.Hexenspeichel(effSkillValue,caster);
			case "horriphobus": return new MagicEffect.Horriphobus(effSkillValue,caster);
			case "ignifaxius": return new MagicEffect.Ignifaxius(effSkillValue,caster);
			case "karnifilo": return new MagicEffect.KarnifiloRaserei(effSkillValue,caster);
			case "klarumpurum": return new MagicEffect.KlarumPurum(effSkillValue,caster);
			case "kraehenruf": return new MagicEffect.Kraehenruf(effSkillValue,caster);
			case "magischerraub": return new MagicEffect.MagischerRaub(effSkillValue,caster);
			case "odemarcanum": return new MagicEffect.OdemArcanum(effSkillValue,caster);
			case "paralue": return new MagicEffect.Paralue(effSkillValue,caster);
			case "penetrizzel": return new MagicEffect.Penetrizzel(effSkillValue,caster);
			case "plumbumbarum": return new MagicEffect.Plumbumbarum(effSkillValue,caster);
			case "ruhekoerper": return new MagicEffect.RuheKoerper(effSkillValue,caster);
			case "sanftmut": return new MagicEffect.Sanftmut(effSkillValue,caster);
			case "scharfesauge": return new MagicEffect.Falkenauge(effSkillValue,caster);
			case "somnigravis": return new MagicEffect.Somnigravis(effSkillValue,caster);
			case "verwandlung": return new MagicEffect.Verwandlung(effSkillValue,caster);
			case "zwingtanz": return new MagicEffect.Zwingtanz(effSkillValue,caster);
			default:
			{
				BaseMagicEffectSpawn sp = null;
				switch(spelleffect) {
				case "geisterruf": sp = new MagicEffect.Geisterruf(effSkillValue,caster); break;
				case "skelettarius": sp = new MagicEffect.Skelettarius(effSkillValue,caster); break;
				case "radau": sp = new MagicEffect.Radau(effSkillValue,caster); break;
				case "genericspawn": sp = new MagicEffect.GenericSpawn(effSkillValue,caster, this); break;
				}
				if (sp!=null) {
					sp.conjuresetting = magicsettings;
					return sp;
				}
				else throw new RPGException("Magic Effect "+spelleffect+" unknown");
			}}
		}
	}
}
