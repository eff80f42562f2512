using System;

namespace Norrorel.LiveScan
{
	/// <summary>Indicates an LED on the device.</summary>
	public enum Led : int
	{
		/// <summary>Single Red LED</summary>
		SingleRed=0,
		/// <summary>Single Green LED</summary>
		SingleGreen=1
	}

	/// <summary>Specifies the state of an LED.</summary>
	public enum LedState : int
	{
		/// <summary>LED is off.</summary>
		Off=0,
		/// <summary>LED is on.</summary>
		On=1,
		/// <summary>LED blinks slowly.</summary>
		BlinkSlow=2,
		/// <summary>LED blinks fast.</summary>
		BlinkFast=3
	}
}
