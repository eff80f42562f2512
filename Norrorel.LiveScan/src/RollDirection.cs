namespace Norrorel.LiveScan
{
	/// <summary>Specifies the direction of a roll.</summary>
	public enum RollDirection : int
	{
		/// <summary>No direction.</summary>
		None=0,
		/// <summary>Roll to the right.</summary>
		Right=1,
		/// <summary>Roll to the left.</summary>
		Left=2
	}
}
