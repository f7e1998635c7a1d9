namespace ObtaRen.Utils
{
	/// <summary>
	/// Converts from statute miles; the factor is the unit count per mile.
	/// </summary>
	public class UnitOfLength
	{
		public static UnitOfLength Kilometers = new UnitOfLength (1.609344);
		/// <summary>
		/// One statute mile is 1609.344 m / 1852 m, about 0.869 nautical miles.
		/// </summary>
		public static UnitOfLength NauticalMiles = new UnitOfLength (0.868976);
		public static UnitOfLength Miles = new UnitOfLength (1.0);

		readonly double _fromMilesFactor;

		UnitOfLength (double fromMilesFactor)
		{
			_fromMilesFactor = fromMilesFactor;
		}

		public double ConvertFromMiles (double input)
		{
			return (input * _fromMilesFactor);
		}
	}
}
