namespace WelsaVik
{
	/// <summary>
	/// Represents a version range with a lower ad upper bound SifVersion version.
	/// </summary>
	public class SifVersionRange
	{
        public SifVersion Lower;
        public SifVersion Upper;

		public SifVersionRange(SifVersion lower, SifVersion upper)
		{
			Lower = lower;
			Upper = upper;
		}
		/// <summary>
		/// Checks that the upper and lower bounds are correct
		/// </summary>
		/// <returns></returns>
		public bool Valid()
		{
			return (Lower <= Upper);
		}
		/// <summary>
		/// Determines if the supplied version is within the range (inclusive)
		/// </summary>
		/// <param name="ver">SifVersion to check</param>
		/// <returns>True if ver is within range, else false</returns>
		public bool Contains(SifVersion ver)
		{
			// Both bounds are inclusive.
			return (ver >= Lower && ver <= Upper);
		}
		public bool Intersects(SifVersionRange other)
		{
			// Inclusive ranges, so ranges that only share an endpoint still intersect.
			if (Lower > other.Upper)
				return false;
			if (Upper < other.Lower)
				return false;
			return true;
		}
	}
}
