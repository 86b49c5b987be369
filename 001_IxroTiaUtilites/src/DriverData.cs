/*
 * Serializable record of a device's driver name, version, date and id; ToString hands the whole
 * object to Log.Properties.
 */
using System;

namespace IxroTia.Utilites
{
	[Serializable]
	public class DriverData
	{
		public string DeviceName { get; set; }
		public string DriverVersion { get; set; }
		public DateTime DriverDate { get; set; }
		public string DriverId { get; set; }

		public override String ToString()
		{
			return Log.Properties(this);
		}
	}

}
