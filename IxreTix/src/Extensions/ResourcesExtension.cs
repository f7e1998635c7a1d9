namespace IxreTix.Extensions
{
    /// <summary>
    /// The font sizes of App.xaml (SmallFont, MediumFont) for code-behind.
    /// </summary>
    public static class ResourcesExtension
    {
        public const double SmallFont = 14;
        public const double MediumFont = 16;
    }
}
