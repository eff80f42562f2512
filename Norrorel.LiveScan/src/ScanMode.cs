namespace Norrorel.LiveScan
{
	/// <summary>Specifies the scan mode for the LiveScan device.</summary>
	public enum ScanMode : int
	{
		/// <summary>Slap Scan</summary>
		Slap=0,
		/// <summary>Roll Scan</summary>
		Roll = 1
	}
}
