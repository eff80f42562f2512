namespace Norrorel.LiveScan
{
	/// <summary>Provides the type of LiveScan device.</summary>
	public enum LiveScanType : int
	{
		/// <summary>Unknown</summary>
		Unknown=0,
		/// <summary>FBI-14</summary>
		Fbi14Print=1,
		/// <summary>Id Flats (MiniLite2)</summary>
		IdFlats=2,
		/// <summary>Mini</summary>
		Mini=3,
		/// <summary>XS</summary>
		XS=4,
		/// <summary>Rugged</summary>
		Rugged=5
	}
}
