/*
 * Removes accents by decomposing text into base letters plus combining marks and dropping the
 * marks; for example, "São" becomes "Sao".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Tallelio.Shared
{
	public class StringHelper
	{
		public static string Normalize(string text)
		{
			return new string(text
								.Normalize(NormalizationForm.FormD)
								.Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) !=
											 UnicodeCategory.NonSpacingMark).ToArray());
		}
	}
}
