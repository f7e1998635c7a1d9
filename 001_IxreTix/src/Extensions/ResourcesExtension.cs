namespace IxreTix.Extensions
{
    // The font sizes of App.xaml (SmallFont, MediumFont) for code-behind.
    public static class ResourcesExtension
    {
        public const double SmallFont = 14;
        public const double MediumFont = 16;
    }
}
