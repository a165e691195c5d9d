using System.Xml;

namespace PRIVIVAN.Model
{
	/// <summary>Prepares an object before XmlSerializer writes it (doSave) and finishes it after reading (doLoad).</summary>
	public interface ISaveLoad
	{
		void doSave();
		void doLoad();
	}

	/// <summary>A settings entry that a later content package merges into instead of replacing.</summary>
	public interface IMergable<T>
	{
		void Merge(T m);
	}

	/// <summary>A globalsettings section that a later content package extends.</summary>
	public interface IExpandable
	{
		void ExpandFromNode(XmlNode x);
	}

	public interface IHasNeighbours
	{
		System.Collections.IEnumerable Neighbours { get; }
	}

	public interface IItemBreakable
	{
		int baseBF { get; }
	}

	/// <summary>Battle actions the AI (or a player) chooses; the BattleController carries them out.</summary>
	public interface IBattleController
	{
		void execAttackCharacterAt(BattleCharacter target);
		void execCastSpellAt(BattleCharacter target);
		void execMoveCharacterTo(Tile target, bool flag);
		void execWait();
	}
}
