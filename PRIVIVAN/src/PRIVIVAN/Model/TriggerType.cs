namespace QuestScripting.QuestUnity
{
	/// <summary>
	/// The kind of place a quest or town trigger stands for; a market stall names its trader set.
	/// </summary>
	public enum TriggerType { marktplatz_waffen, marktplatz_kraeuter }
}
