using System.Linq;

namespace Norrorel.LiveScan
{
	/// <summary>Provides the possible status of the LiveScan device.</summary>
	public enum DeviceStatus
	{
		/// <summary>Status is unknown.</summary>
		Unknown=0,
		/// <summary>Device is initializing and performing calibration.</summary>
		Calibrating = 1,
		/// <summary>Device is capturing an image.</summary>
		Capturing=2,
		/// <summary>Device is closed</summary>
		Closed=3,
		/// <summary>Device is transitioning from an open state to a closed state.</summary>
		Closing=4,
		/// <summary>Device has been disconnected.</summary>
		Disconnected=5,
		/// <summary>Device is in an error state.</summary>
		Error=6,
		/// <summary>Device is transitioning from a closed state to an open state.</summary>
		Initializing=7,
		/// <summary>Device is completely open and ready for use.</summary>
		OpenFull=8,
		/// <summary>Device is partially open.</summary>
		OpenPartial=9,
		/// <summary>Device is preparing to capture an image</summary>
		PreparingCapture=10,
		/// <summary>Device is being tested</summary>
		Testing=11
	}
}
