// Stand-in for PascalABC.NET's system unit, which no package registry serves:
// only the members that Form1.cs calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace PABCSystem
{
	public static class PABCSystem
	{
		public static void Halt() => Environment.Exit(0);

		public static int Max(int a, int b) => Math.Max(a, b);

		public static long Min(long a, long b) => Math.Min(a, b);

		// The resource embedded in Config.exe under that name.
		public static Stream GetResourceStream(string name) => typeof(PABCSystem).Assembly.GetManifestResourceStream(name);
	}
}

namespace PABCSystem_implementation______
{
	public static class Extensions
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var a in items)
				action(a);
		}
	}
}
