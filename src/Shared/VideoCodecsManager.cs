/*
 * Lazily created singleton that stores video codec entries through its GenericDAL base. It seeds
 * VP8, VP9 and H264 when the store is empty and loads the enabled ones into a PortSipLib engine.
 * SetEngine must be called before InitCodecs, or InitCodecs does nothing.
 */
using PortSip.AndroidSample;
using PortSIP;

namespace Tallelio.Shared
{
    public class VideoCodecsManager : GenericDAL<VideoCodecItem>
    {
        private PortSipLib engine;

        private static VideoCodecsManager _instance;

        /// <summary>
        /// File name handed to the GenericDAL base for this store.
        /// </summary>
        public override string DB_FILE_NAME => "VideoCodecs.fdb";

        public static VideoCodecsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VideoCodecsManager();
                    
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

            // H264 is mapped to payload type 117, in RTP's dynamic range of 96 to 127. The mapping
            // is set both before the codec list is rebuilt and after it.
            engine.setVideoCodecPayloadType(VIDEOCODEC_TYPE.VIDEOCODEC_H264, 117);

            // Clears first so the engine's list matches the stored entries; enabled codecs are
            // added in their stored order.
            engine.clearVideoCodec();

            foreach (VideoCodecItem codecItem in Items)
            {
                if (codecItem.Enabled)
                {
                    engine.addVideoCodec(codecItem.CodecType);
                }
            }
            engine.setVideoCodecPayloadType(VIDEOCODEC_TYPE.VIDEOCODEC_H264, 117);
        }

        public void CreateCodecs()
        {
            // Replaces everything with three enabled entries: VP8, VP9 and H264.
            Clear();
            Save(new VideoCodecItem(VIDEOCODEC_TYPE.VIDEOCODEC_VP8, true));
            Save(new VideoCodecItem(VIDEOCODEC_TYPE.VIDEOCODEC_VP9, true));
            Save(new VideoCodecItem(VIDEOCODEC_TYPE.VIDEOCODEC_H264, true));
        }
    }
}
