/*
 * Plays the local DTMF tone for a dialer key position, if the system setting for dialing tones is
 * on, and returns that key's DTMF event code. Positions 0-8 play 1-9 and return 1-9. Position 9
 * plays star and returns 10, position 10 plays 0 and returns 0, and position 11 plays pound and
 * returns 11. Those match DtmfHelper's codes for '*', '0' and '#'. Any other position plays
 * nothing and returns 0.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Provider;

namespace Tallelio.Droid
{
	public class DtmfToneHelper
	{
        public static int PlayTone(Context c, int dialerPos)
		{
			bool dtmfToneEnabled = Settings.System.GetInt(c.ContentResolver, Settings.System.DtmfToneWhenDialing) == 1;
			int currentVolume = ((AudioManager)c.GetSystemService(Context.AudioService)).GetStreamVolume(Stream.Dtmf);
			// Integer scaling of the DTMF stream volume. For example, a volume of 9 gives 900 / 15
			// = 60.
			int tonevol = (100 * currentVolume) / 15;
			var dtmfGenerator = new ToneGenerator(Stream.Dtmf, tonevol);
			int newPos = 0;
			switch (dialerPos)
			{
				case 0:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf1, 160);
					newPos = 1;
					break;
				case 1:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf2, 160);
					newPos = 2;
					break;
				case 2:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf3, 160);
					newPos = 3;
					break;
				case 3:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf4, 160);
					newPos = 4;
					break;
				case 4:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf5, 160);
					newPos = 5;
					break;
				case 5:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf6, 160);
					newPos = 6;
					break;
				case 6:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf7, 160);
					newPos = 7;
					break;
				case 7:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf8, 160);
					newPos = 8;
					break;
				case 8:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf9, 160);
					newPos = 9;
					break;
				case 9:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.DtmfS, 160);
					newPos = 10;
					break;
				case 10:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.Dtmf0, 160);
					newPos = 0;
					break;
				case 11:
					if (dtmfToneEnabled)
						dtmfGenerator.StartTone(Tone.DtmfP, 160);
					newPos = 11;
					break;
			}
			// The generator is released 170 ms later, after the 160 ms tone has finished. When no
			// tone played, it is released immediately.
			if (dtmfToneEnabled)
				new Handler().PostDelayed(() => { dtmfGenerator.Release(); }, 170);
			else
				dtmfGenerator.Release();

			return newPos;
		}
	}
}
