/*
 * Identifies the device maker once and caches it: iOS players are Apple; otherwise the device
 * model is searched, ignoring case, for the Samsung and then the Amazon enum name, else Unknown.
 */
using UnityEngine;
using System;

namespace HardCore.Unity
{
	public enum Manufacturer
	{
		Unknown,
		Apple,
		Samsung,
		Amazon
	}

	public static class Platform
	{
		/// <summary>
		/// Null until the first read; later reads reuse this value.
		/// </summary>
		static Manufacturer?	sManufacturer;

		public static Manufacturer Manufacturer
		{
			get
			{
				if( !sManufacturer.HasValue )
				{
					if( Application.platform == RuntimePlatform.IPhonePlayer )
						sManufacturer = Manufacturer.Apple;
					else if( SystemInfo.deviceModel.IndexOf( Manufacturer.Samsung.ToString(), StringComparison.OrdinalIgnoreCase ) >= 0 )
						sManufacturer = Manufacturer.Samsung;
					else if( SystemInfo.deviceModel.IndexOf( Manufacturer.Amazon.ToString(), StringComparison.OrdinalIgnoreCase ) >= 0 )
						sManufacturer = Manufacturer.Amazon;
					else
						sManufacturer = Manufacturer.Unknown;
				}

				return sManufacturer.Value;
			}
		}
	}
}
