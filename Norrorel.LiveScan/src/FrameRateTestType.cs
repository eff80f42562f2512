using System.Linq;

namespace Norrorel.LiveScan
{
	/// <summary>
	/// Specifies the type of frame rate test to perform.
	/// </summary>
	public enum FrameRateTestType : int
	{
		/// <summary>
		/// This performs the test and computes the frame rate purly from the size and transfer 
		/// rate of the raw image
		/// </summary>
		Raw = 0,
		/// <summary>
		/// This performs the test as if it were an actual image capture and computes the 
		/// frame rate from the size and transfer rate of the fully processed image.
		/// </summary>
		Processed = 1,
	}
}
