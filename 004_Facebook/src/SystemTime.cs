/*
 * Gives wall-clock seconds from DateTime ticks and elapsed seconds since the class first
 * initialized.
 */
using System;

public static class SystemTime {

	private static double _timeAtLaunch = time;

	//current time in seconds
	public static double time {
	  get {
      return (System.DateTime.Now.Ticks*1e-7);
	  }
	}
	
	public static double timeSinceLaunch {
	  get {
		return time - _timeAtLaunch;
	  }
	}

}
