/*
 * Treats a string as an image path when it ends, case-insensitively, in jpg, gif, png, tga or bmp;
 * anything else counts as YouTube.
 */
namespace ElteRex
{
    using System.Text.RegularExpressions;

    public static class StringExtensions
    {
        public static bool IsImageURL(this string str)
        {
            return Regex.IsMatch(str, @"(?i)^.*\.(jpg|gif|png|tga|bmp)$");
        }

        public static bool IsYoutubeURL(this string str)
        {
            return !IsImageURL(str);
        }


    }
}
