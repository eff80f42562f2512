namespace Norrorel.LiveScan
{
	/// <summary>Specifies the type of down sampling for slap images.</summary>
	public enum SlapSpeed : int
	{
		/// <summary>
		/// High quality.
		/// </summary>
		HighQuality = 0,
		/// <summary>
		/// Down-sample one level.  A 7 degree gamma boost is applied to the round 2.5 degree boost
		/// that the firmware supports.
		/// </summary>
		Downsample0 = 1,
		/// <summary>
		/// Downsample two levels.  A 9 degree gamma boost is applied to the base 4 degree boost that 
		/// the firmware supports.
		/// </summary>
		Downsample2 = 2,
		/// <summary>
		/// Down-sample three levels.  Downsample three levels with an additional 9 degree gamma boost.
		/// </summary>
		Downsample3 = 3
	}
}
