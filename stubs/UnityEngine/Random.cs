// Stand-in for the Unity engine (UnityEngine): Random (float range inclusive, int range max-exclusive).
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random s_Random = new System.Random();

		public static float value { get { return (float)s_Random.NextDouble(); } }
		/// <summary>
		/// NextDouble stays below 1, so max comes only from rounding; Unity's float Range includes
		/// max.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = s_Random.NextDouble() * 2 * System.Math.PI, r = System.Math.Sqrt(s_Random.NextDouble());
				return new Vector2((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)));
			}
		}
		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
