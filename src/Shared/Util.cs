/*
 * Packs and unpacks 16-bit values as two bytes with the low byte first, dropping bits above 16;
 * for example, 300 becomes {44, 1} and back.
 */
namespace Tallelio.Shared
{
	public class Util
	{
		public static int BytesToInt(byte byteLow, byte byteHigh)
		{
			return (byteHigh & 0xFF) << 8 | (byteLow & 0xFF);
		}

		/* inteiro para bytes */
		public static byte[] IntToBytes(int a)
		{
			byte[] ret =
			{
				(byte) (a & 0xFF),
				(byte) ((a >> 8) & 0xFF)
			};
			return ret;
		}
	}
}
