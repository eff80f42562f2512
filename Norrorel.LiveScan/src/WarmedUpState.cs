namespace Norrorel.LiveScan
{
	/// <summary>Provides information about the state of the device.</summary>
	public enum WarmedUpState : int
	{
		/// <summary>Unknown state.</summary>
		Unknown=0,
		/// <summary>Warming up.</summary>
		WarmingUp=1,
		/// <summary>Warmed up.</summary>
		WarmedUp=2
	}
}
