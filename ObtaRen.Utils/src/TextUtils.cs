/*
 * Removes accents by decomposing text with FormD, dropping the combining marks and recomposing. It
 * then maps Polish ł and Ł by hand.
 */
using System.Globalization;
using System.Text;

namespace ObtaRen.Utils
{
    public static class TextUtils
    {
        public static string RemoveDiacritics(this string text)
        {
            var normalizedText = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            foreach (char c in normalizedText)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            // Ł has no canonical decomposition, so FormD leaves it whole and it must be replaced
            // directly. Traced: "Łódź" becomes "Lodz".
            return stringBuilder.ToString().Normalize(NormalizationForm.FormC).Replace("ł", "l").Replace("Ł", "L");
        }
    }
}
