// Ad stand-in: a plain replacement for the ad SDK's Appodeal class. It shows nothing; after
// initialize an ad counts as loaded, and show records which kinds were shown.
using System.Collections.Generic;

namespace AppodealAds.Unity.Api
{
	public static class Appodeal
	{
		static bool loaded;
		public static List<int> Shown = new List<int>();
		public static void initialize(string appKey) { loaded = true; }
		public static bool isLoaded(int adTypes) { return loaded; }
		public static void show(int adTypes) { Shown.Add(adTypes); }
	}
}
