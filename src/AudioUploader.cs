using System.Text;
using UnityEngine;

/// <summary>
/// TheSoundApp's way to the upload queue. AudioQueue sends the queued sounds and reports each
/// attempt here; Process hands each outcome to TheSoundApp once.
/// </summary>
public static class AudioUploader
{
    // Outcome not yet taken by Process: 1 a finished upload, -1 a transport failure, 0 none.
    private static int _result;
    // Would be true while AudioUploader itself had a request in flight; the queue uploads, so it never has.
    private static bool _isUploadingToFB;

    // The new sound's link from the last finished upload.
    public static string SoundURL { get; private set; }

    public static void Initialize()
    {
        _result = 0;
        SoundURL = null;
        AudioQueue.Instance.Initialize();
    }

    public static void UploadAudio(byte[] data)
    {
        AudioQueue.Instance.PostSound(data);
    }

    public static int Process()
    {
        int result = _result;
        _result = 0;
        return result;
    }

    public static bool IsUploadingToFB()
    {
        return _isUploadingToFB;
    }

    public static void Cancel()
    {
        _result = 0;
    }

    // Called by AudioQueue for each reply that arrived. Only a stored sound counts; the queue has
    // already reported an empty or "Out of tokens" reply. The link follows the 12-byte token block.
    public static void OnUploadDone(WWW www)
    {
        byte[] bytes = www.bytes;
        if (bytes.Length <= 12 || www.text.Contains("Out of tokens"))
            return;
        SoundURL = Encoding.UTF8.GetString(bytes, 12, bytes.Length - 12).Trim();
        _result = 1;
    }

    // Called by AudioQueue when an upload failed in transport; the queue retries it later.
    public static void OnUploadFailed()
    {
        _result = -1;
    }
}
