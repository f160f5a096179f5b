// Stand-in for the engine's UnityEngine.Random: xorshift128 generator; int Range excludes max, float Range and value include it.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random() { InitState(Environment.TickCount); }

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
		}

		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max)
		{
			if (min == max) return min;
			uint span = (uint)Math.Abs((long)max - min);
			return min < max ? (int)(min + Next() % span) : (int)(min - Next() % span);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 p;
				do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
				return p;
			}
		}
		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 p;
				do p = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
				return p;
			}
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 p;
				do p = insideUnitSphere; while (p.sqrMagnitude < 1e-6f);
				return p.normalized;
			}
		}
		public static Quaternion rotation
		{
			get
			{
				Quaternion q;
				do q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (Quaternion.Dot(q, q) > 1f || Quaternion.Dot(q, q) < 1e-6f);
				return q.normalized;
			}
		}
	}
}
