/*
 * Removes accents by decomposing the text, dropping the non-spacing marks and recomposing what is
 * left, so "é" becomes "e". The text must not be null.
 */
using System.Text;
using System.Linq;
using System.Globalization;

namespace Tallelio.Droid
{
	public class GrammarUtil
	{
		public static string RemoveDiacritics(string text)
		{
			var normalizedString = text.Normalize(NormalizationForm.FormD);
			var stringBuilder = new StringBuilder();

			foreach (var c in normalizedString)
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
					stringBuilder.Append(c);

			return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
		}
    }
}
