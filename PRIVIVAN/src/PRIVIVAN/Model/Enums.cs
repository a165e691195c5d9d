namespace PRIVIVAN.Model
{
	/// <summary>Where a settings file comes from: the core data, a content package or a user mod.</summary>
	public enum ContentType { Core, DLC, Usermod }

	public enum Damagetype { physical, mental, sickness, magical, fire }

	public enum Gender { m, w }

	/// <summary>The gods; a hero's Gottheit attribute 1 is the first (PlayerCharacter.god adds 22).</summary>
	public enum GodChoice { Praios = 23, Rondra, Efferd, Travia, Boron, Hesinde, Firun, Tsa, Phex, Peraine, Ingerimm, Rahja, Ifirn, Swafnir }

	/// <summary>A monster's class, read as a number from monster.xml.</summary>
	public enum NPCType { any, undead, demonic, ghostly }

	public enum LandRouteType { none, any, road, forest, mountain, swamp, seawater }

	public enum RouteType { land, highsea }

	public enum LockableState { open, closed, locked }

	public enum TriggerState { inactive, active, done }

	public enum AssetType { Asset }

	public enum ItemType { General, Weapon, Armor, Ammo, Equippable, Tool, Document, Jewelry, Herb, Ingredient, Poison, Potion }

	public enum ModifierType { skill, weaponskill, spell }

	public enum cAttackType { unarmed, melee, ranged, throwing, magic }

	public enum ActionChoice { melee, ranged, magic }

	public enum FaceDir { north, northeast, east, southeast, south, southwest, west, northwest }

	/// <summary>How a battle ended; none while it runs.</summary>
	public enum BattleResult { none, victory, fleeordie }

	public enum BaseType { standard, waffe, fernwaffe, magie }

	public enum CharClass { zwerg }
}
