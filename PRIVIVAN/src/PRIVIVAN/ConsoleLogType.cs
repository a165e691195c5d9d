namespace PRIVIVAN
{
	/// <summary>
	/// The channel a dice-log line is written to (MCPIF.LogDiceroll).
	/// </summary>
	public enum ConsoleLogType { general, warning, damage, effect, magic, skill, money, godgrace, xplog }

	/// <summary>
	/// State of a language's version check (CraftyLocalization).
	/// </summary>
	public enum EVOState { unknown, check }
}
