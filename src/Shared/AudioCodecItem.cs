/*
 * Pairs one audio codec type with whether it is enabled, as one stored entry.
 */
using PortSIP;

namespace Tallelio.Shared
{
    public class AudioCodecItem
    {
        public AUDIOCODEC_TYPE CodecType;
        public bool Enabled;

        public AudioCodecItem(AUDIOCODEC_TYPE type, bool enabled)
        {
            CodecType = type;
            Enabled = enabled;
        }
    }
}
