/*
 * Lazily created singleton that stores audio codec entries through its GenericDAL base. It seeds
 * defaults when the store is empty and pushes the enabled ones into a PortSipLib engine. SetEngine
 * must be called before InitCodecs, or InitCodecs does nothing.
 */
using PortSip.AndroidSample;
using PortSIP;

namespace Tallelio.Shared
{
    public class AudioCodecsManager : GenericDAL<AudioCodecItem>
    {
        private PortSipLib engine;

        private static AudioCodecsManager _instance;

        /// <summary>
        /// File name handed to the GenericDAL base for this store.
        /// </summary>
        public override string DB_FILE_NAME => "AudioCodecs.fdb";

        public static AudioCodecsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AudioCodecsManager();

                    // Seeds defaults only the first time the instance is built and only when no
                    // entries exist.
                    if (_instance.Items.Count == 0)
                    {
                        _instance.CreateCodecs();
                    }
                }
                return _instance;
            }
        }

        public void SetEngine(PortSipLib engine)
        {
            this.engine = engine;
        }

        public void InitCodecs()
        {
            if (engine == null)
            {
                return;
            }

            // Clears first so the engine's list matches the stored entries exactly; enabled codecs
            // are added in their stored order.
            engine.clearAudioCodec();

            foreach (AudioCodecItem codecItem in Items)
            {
                if (codecItem.Enabled)
                {
                    engine.addAudioCodec(codecItem.CodecType);
                }
            }
        }

        public void CreateCodecs()
        {
            // Replaces everything with five entries: G729, PCMA and PCMU enabled, G722 and GSM
            // disabled.
            Clear();
            Save(new AudioCodecItem(AUDIOCODEC_TYPE.AUDIOCODEC_G729, true));
            Save(new AudioCodecItem(AUDIOCODEC_TYPE.AUDIOCODEC_PCMA, true));
            Save(new AudioCodecItem(AUDIOCODEC_TYPE.AUDIOCODEC_PCMU, true));
            Save(new AudioCodecItem(AUDIOCODEC_TYPE.AUDIOCODEC_G722, false));
            Save(new AudioCodecItem(AUDIOCODEC_TYPE.AUDIOCODEC_GSM, false));
        }
    }
}
