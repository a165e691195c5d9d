namespace DebugTools
{
	/// <summary>An object that chooses which of its members DebugDumper shows.</summary>
	public interface IDebugDumpMask
	{
		bool GetMask(string memberName);
	}
}
