namespace torneTec.Common.Foundation.GUIInterfaces
{
	/// <summary>
	/// The unit of a Coordinate.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum CoordinatesUnit
	{
		None
	}
}
