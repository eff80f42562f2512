using System;

namespace Norrorel.LiveScan
{
	/// <summary>Print types that can be captured by the device.</summary>
	public enum PrintType : int
	{
		/// <summary>
		/// FBI Roll.
		/// </summary>
		FbiRoll=0,
		/// <summary>
		/// FBI Single Slap.
		/// </summary>
		Fbi1Slap=1,
		/// <summary>
		/// FBI 4-Slap.
		/// </summary>
		Fbi4Slap=2,
		/// <summary>
		/// Type-14 Slap
		/// </summary>
		Type14Slap = 3,
		/// <summary>
		/// IdFlats 2-Slap.
		/// </summary>
		[Obsolete("Use PrintType.Type14Slap instead.")]
		IdFlats2Slap=3,
		/// <summary>
		/// IdFlats 4-Slap.
		/// </summary>
		[Obsolete("Use PrintType.Type14Slap instead.")]
		IdFlats4Slap=4
	}
}
