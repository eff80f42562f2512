namespace Norrorel.LiveScan
{
	/// <summary>
	/// The values are the native integer codes and are grouped by topic, not ordered. Never
	/// renumber them.
	/// </summary>
	enum ResultCode : int
	{
		Success = 0,

		// Calibration errors:
		CalibrationError = 1,

		// Device errors:
		DeviceError = 2,
		DeviceNeedsReset = 3,
		DeviceNotConnected = 4,

		// Conditions relating to the current state
		DeviceNotOpen = 5,

		// Parameter and handle errors:
		InvalidData = 6,
		InvalidHandle = 7,
		InvalidLedState = 8,
		InvalidLedType = 9,
		InvalidOperation = 10,
		InvalidParameter = 11,
		NullParameter = 15,

		// Library related
		LibraryError = 255,
		/// <summary>
		/// The value is 12, though the entry is listed after 255.
		/// </summary>
		LibraryNotFound = 12,

		// System related
		NeedWarmup = 16,
		NotInitialized = 13,
		NotLicensed = 14,
		OutOfMemory = 17,
		Sse2NotSupported = 18,
		/// <summary>
		/// The value is 4096, outside the small sequence used by the other codes.
		/// </summary>
		NotImplemented = 4096
	}
}
