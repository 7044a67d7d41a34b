/*
 * Pairs a number with a CoordinatesUnit and exposes both only through getters, so a Coordinate
 * keeps the values it was constructed with.
 */
namespace torneTec.Common.Foundation.GUIInterfaces
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Coordinate
	{
		double value;

		public double Value
		{
			get
			{
				return this.value;
			}
		}
		CoordinatesUnit unit;

		public CoordinatesUnit Unit
		{
			get
			{
				return unit;
			}
		}

		/// <summary>
		/// Value keeps its default 0.0 here, so this constructor yields zero with unit None.
		/// </summary>
		public Coordinate()
		{
			this.unit = CoordinatesUnit.None;
		}

		public Coordinate(double value, CoordinatesUnit unit)
		{
			this.value = value;
			this.unit = unit;
		}
	}
}
