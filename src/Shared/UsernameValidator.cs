/*
 * Accepts a non-null username of one or more ASCII letters, digits, '*' or '#', no longer than
 * TAM_MAX_NOME_USUARIO.
 */
using System.Text.RegularExpressions;

namespace Tallelio.Shared
{
	public class UsernameValidator
	{
		private static readonly string regex = @"^[a-zA-Z0-9\*\#]+$";

		public static bool ValidateUsername(string username)
		{
			return username != null && username.Length <= RxTxConsts.TAM_MAX_NOME_USUARIO && Regex.IsMatch(username, regex);
		}
	}
}
