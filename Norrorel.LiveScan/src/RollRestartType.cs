namespace Norrorel.LiveScan
{
	/// <summary>Specifies why a roll was restarted.</summary>
	public enum RollRestartType : int
	{
		/// <summary>Bad splice.</summary>
		BadSplice=0,
		/// <summary>Position.</summary>
		Position=1,
		/// <summary>Image is empty.</summary>
		ImageEmpty=2,
		/// <summary>Jumped.</summary>
		Jumped=3,
		/// <summary>Backwards movement.</summary>
		BackwardsMovement=4,
		/// <summary>Rolled too fast.</summary>
		TooFast=5
	}
}
