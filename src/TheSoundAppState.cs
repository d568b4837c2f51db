public enum TheSoundAppState
{
    Idle,
    PrepareRecording,
    PrepareRecordingReply,
    // Recording
    Recording,
    // Recording, Reply
    RecordingReply,
    // In Playback
    Playing,
    // Downloading
    Downloading,
    // Uploading
    Uploading,
    /// <summary>
    /// Numeric values follow declaration order, so inserting members renumbers later states.
    /// </summary>
    UploadingReply,
    Ready,
    ReplyReady,
    Keep,
    Deleting,
};
