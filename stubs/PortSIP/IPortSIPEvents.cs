// Stand-in for the PortSIP VoIP SDK's event interface, which is not served here: the engine raises
// these to the listener it is given.
namespace PortSIP
{
    public interface IPortSIPEvents
    {
        void onACTVTransferFailure(long sessionId, string reason, int code);
        void onAudioRawCallback(long sessionId, int callbackType, byte[] data, int dataLength, int samplingFreqHz);
        void onDialogStateUpdated(string BLFMonitoredUri, string BLFDialogState, string BLFDialogId, string BLFDialogDirection);
        void onInviteAnswered(long sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, string sipMessage);
        void onInviteBeginingForward(string forwardTo);
        void onInviteClosed(long sessionId);
        void onInviteConnected(long sessionId);
        void onInviteFailure(long sessionId, string reason, int code, string sipMessage);
        void onInviteIncoming(long sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, string sipMessage);
        void onInviteRinging(long sessionId, string statusText, int statusCode, string sipMessage);
        void onInviteSessionProgress(long sessionId, string audioCodecNames, string videoCodecNames, bool existsEarlyMedia, bool existsAudio, bool existsVideo, string sipMessage);
        void onInviteTrying(long sessionId);
        void onInviteUpdated(long sessionId, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, string sipMessage);
        void onPlayAudioFileFinished(long sessionId, string fileName);
        void onPlayVideoFileFinished(long sessionId);
        void onPresenceOffline(string fromDisplayName, string from);
        void onPresenceOnline(string fromDisplayName, string from, string stateText);
        void onPresenceRecvSubscribe(long subscribeId, string fromDisplayName, string from, string subject);
        void onReceivedRefer(long sessionId, long referId, string to, string referFrom, string referSipMessage);
        void onReceivedRTPPacket(long sessionId, bool isAudio, byte[] RTPPacket, int packetSize);
        void onReceivedSignaling(long sessionId, string signaling);
        void onRecvDtmfTone(long sessionId, int tone);
        void onRecvInfo(string infoMessage);
        void onRecvMessage(long sessionId, string mimeType, string subMimeType, byte[] messageData, int messageDataLength);
        void onRecvNotifyOfSubscription(long sessionId, string notifyMessage, byte[] messageData, int messageDataLength);
        void onRecvOptions(string optionsMessage);
        void onRecvOutOfDialogMessage(string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, byte[] messageData, int messageDataLength, string sipMessage);
        void onReferAccepted(long sessionId);
        void onReferRejected(long sessionId, string reason, int code);
        void onRegisterFailure(string statusText, int statusCode, string sipMessage);
        void onRegisterSuccess(string statusText, int statusCode, string sipMessage);
        void onRemoteHold(long sessionId);
        void onRemoteUnHold(long sessionId, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo);
        void onSendingRtpPacket(long sessionId, bool isAudio, byte[] RTPPacket, int packetSize);
        void onSendingSignaling(long sessionId, string signaling);
        void onSendMessageFailure(long sessionId, long messageId, string reason, int code);
        void onSendMessageSuccess(long sessionId, long messageId);
        void onSendOutOfDialogMessageFailure(long messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code);
        void onSendOutOfDialogMessageSuccess(long messageId, string fromDisplayName, string from, string toDisplayName, string to);
        void onSubscriptionFailure(long subscribeId, int statusCode);
        void onSubscriptionTerminated(long subscribeId);
        void onTransferRinging(long sessionId);
        void onTransferTrying(long sessionId);
        int onVideoRawCallback(long sessionId, int callbackType, int width, int height, byte[] data, int dataLength);
        void onWaitingFaxMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount);
        void onWaitingVoiceMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount);
        void onACTVTransferSuccess(long sessionId);
    }
}
