namespace Norrorel.LiveScan
{
	/// <summary>Provides the states that indicate where the schema is during the schema lifecycle.</summary>
	public enum SchemaState : int
	{
		/// <summary>Other</summary>
		Other=0,
		/// <summary>Ready for something to be placed</summary>
		Ready=1,
		/// <summary>Image captured</summary>
		Captured=2,
		/// <summary>Image accepted</summary>
		Accepted=3,
		/// <summary>Image rejected</summary>
		Rejected=4,
		/// <summary>Initializing</summary>
		Initializing=5,
		/// <summary>An error occured</summary>
		Error=6,
		/// <summary>Currently capturing</summary>
		Capturing=7
	}
}
