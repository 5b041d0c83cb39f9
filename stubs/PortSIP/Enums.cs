// Stand-in for the enums of the PortSIP VoIP SDK, which is not served here; values as the SDK gives them.
namespace PortSIP
{
    public enum AUDIOCODEC_TYPE
    {
        AUDIOCODEC_NONE = -1,
        AUDIOCODEC_PCMU = 0,
        AUDIOCODEC_GSM = 3,
        AUDIOCODEC_PCMA = 8,
        AUDIOCODEC_G722 = 9,
        AUDIOCODEC_G729 = 18
    }

    public enum VIDEOCODEC_TYPE
    {
        VIDEO_CODEC_NONE = -1,
        VIDEOCODEC_I420 = 113,
        VIDEOCODEC_VP8 = 120,
        VIDEOCODEC_VP9 = 122,
        VIDEOCODEC_H264 = 125
    }

    public enum DTMF_METHOD
    {
        DTMF_RFC2833 = 0,
        DTMF_INFO = 1
    }

    public enum TRANSPORT_TYPE
    {
        TRANSPORT_UDP = 0,
        TRANSPORT_TLS = 1,
        TRANSPORT_TCP = 2
    }

    public enum SRTP_POLICY
    {
        SRTP_POLICY_NONE = 0,
        SRTP_POLICY_FORCE = 1
    }

    /// <summary>
    /// Only the none level is declared here; the SDK's enum also lists error, warning, info and
    /// debug levels.
    /// </summary>
    public enum PORTSIP_LOG_LEVEL
    {
        PORTSIP_LOG_NONE = -1
    }

    public enum AUDIO_RECORDING_FILEFORMAT
    {
        AUDIO_RECORDING_FILEFORMAT_WAV = 1
    }

    public enum RECORD_MODE
    {
        RECORD_MODE_NONE = 0,
        RECORD_MODE_BOTH = 3
    }
}
