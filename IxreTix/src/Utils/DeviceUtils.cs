/*
 * Holds device metrics as settable static properties and shifts header margins for each platform.
 */
using Xamarin.Forms;

namespace IxreTix.Utils
{
	public static class DeviceUtils
	{
		public static bool IsIphoneX { get; set; }
		public static int ScreenWidth { get; set; }
		public static float Scale { get; set; }
		public static float SafeAreaTopInset { get; set; }
		public static float SafeAreaBottomInset { get; set; }

		public static void UpdateHeaderForX(this View visualElement)
		{
			if (!IsIphoneX) return;

			var margin = visualElement.Margin;
			// Each call adds 13 to the current top margin, so calling it twice on one view shifts
			// it by 26.
			margin.Top += 13;
			visualElement.Margin = margin;
		}

		public static void UpdateHeaderForAndroid(this View navigationBar)
		{
			if (Device.RuntimePlatform != Device.Android) return;

			var margin = navigationBar.Margin;
			margin.Top -= 15;
			navigationBar.Margin = margin;
		}
	}
}
