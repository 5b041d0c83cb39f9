using Android.Util;

namespace Tallelio.Shared
{
	public class UsernameValidator
	{
		private static readonly string regex = @"^[a-zA-Z0-9\*\#]+$";
	}
}
