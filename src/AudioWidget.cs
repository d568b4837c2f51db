using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Records from the microphone into one clip, keeps how much of it was recorded, and converts
/// sounds to and from IMA ADPCM WAV files (mono, 4 bits per sample), the format sent to and
/// received from the server.
/// </summary>
public class AudioWidget
{
    private const int BLOCKALIGN = 256;
    private const int SAMPLESPERBLOCK = (BLOCKALIGN - 4) * 2 + 1;

    private static readonly int[] StepTable = {
        7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66,
        73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408,
        449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
        2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630,
        9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767 };
    private static readonly int[] IndexTable = { -1, -1, -1, -1, 2, 4, 6, 8 };

    private AudioClip _clip;
    private int _lenSamples;
    // True from Record until the recording is seen to end, by Stop or by a full clip.
    private bool _isRecording;

    public void Init()
    {
        _clip = null;
        _lenSamples = 0;
        _isRecording = false;
    }

    public void Record()
    {
        _clip = Microphone.Start(null, false, Settings.RecordMaxDuration, Settings.SampleRate);
        _lenSamples = 0;
        _isRecording = true;
    }

    public bool IsRecording()
    {
        return Microphone.IsRecording(null);
    }

    public int GetRecordingPosition()
    {
        return Microphone.GetPosition(null);
    }

    public void Process()
    {
        KeepLength();
    }

    public void Stop()
    {
        KeepLength();
        _isRecording = false;
        Microphone.End(null);
    }

    // A microphone that stopped by itself has filled the whole clip.
    private void KeepLength()
    {
        if (!_isRecording)
            return;
        if (Microphone.IsRecording(null))
            _lenSamples = Microphone.GetPosition(null);
        else
        {
            _lenSamples = _clip.samples;
            _isRecording = false;
        }
    }

    public int GetCurrentLenInSamples()
    {
        return _lenSamples;
    }

    public AudioClip GetRecordAudioClip()
    {
        return _clip;
    }

    // The caller plays the clip on its own AudioSource; the widget has none, so nothing to do.
    public void Play()
    {
    }

    public byte[] GetADPCMWAVData(int lenSamples)
    {
        float[] samples = new float[_clip.samples * _clip.channels];
        _clip.GetData(samples, 0);
        short[] pcm = new short[Math.Min(lenSamples, samples.Length)];
        for (int i = 0; i < pcm.Length; i++)
            pcm[i] = (short)Math.Clamp((int)Math.Round(samples[i] * 32767f), -32768, 32767);
        return EncodeWAV(pcm, _clip.frequency);
    }

    /// <summary>
    /// Decodes the IMA ADPCM WAV file that starts at offset; null when there is none.
    /// </summary>
    public AudioClip CreateAudioClipFromADPCMData(byte[] data, int offset)
    {
        int rate;
        short[] pcm = DecodeWAV(data, offset, out rate);
        if (pcm == null || pcm.Length == 0)
            return null;
        float[] samples = new float[pcm.Length];
        for (int i = 0; i < pcm.Length; i++)
            samples[i] = pcm[i] / 32768f;
        AudioClip clip = AudioClip.Create("voxx", samples.Length, 1, rate, false, false);
        clip.SetData(samples, 0);
        return clip;
    }

    // One decoder step: applies the nibble to the predictor and the step index.
    private static int DecodeNibble(int nibble, ref int predictor, ref int index)
    {
        int step = StepTable[index];
        int diff = step >> 3;
        if ((nibble & 4) != 0) diff += step;
        if ((nibble & 2) != 0) diff += step >> 1;
        if ((nibble & 1) != 0) diff += step >> 2;
        predictor = Math.Clamp((nibble & 8) != 0 ? predictor - diff : predictor + diff, -32768, 32767);
        index = Math.Clamp(index + IndexTable[nibble & 7], 0, 88);
        return predictor;
    }

    // Blocks of BLOCKALIGN bytes; the last one is cut after the 4-byte group that holds the
    // last sample, as the format allows. The fact chunk holds the exact sample count.
    private static byte[] EncodeWAV(short[] pcm, int rate)
    {
        MemoryStream data = new MemoryStream();
        int predictor = 0, index = 0;
        // The first step size fits the first difference, so a loud start is followed at once.
        while (pcm.Length > 1 && index < 88 && StepTable[index] < Math.Abs(pcm[1] - pcm[0]))
            index++;
        for (int start = 0; start < pcm.Length; start += SAMPLESPERBLOCK)
        {
            predictor = pcm[start];
            data.WriteByte((byte)predictor);
            data.WriteByte((byte)(predictor >> 8));
            data.WriteByte((byte)index);
            data.WriteByte(0);
            int groups = Math.Min((pcm.Length - start - 1 + 7) / 8, (BLOCKALIGN - 4) / 4);
            for (int i = 0; i < groups * 8; i += 2)
            {
                int b = 0;
                for (int half = 0; half < 2; half++)
                {
                    // Past the end the last sample is repeated.
                    int sample = pcm[Math.Min(start + 1 + i + half, pcm.Length - 1)];
                    int diff = sample - predictor;
                    int nibble = diff < 0 ? 8 : 0;
                    nibble |= Math.Min(7, (Math.Abs(diff) << 2) / StepTable[index]);
                    DecodeNibble(nibble, ref predictor, ref index);
                    b |= nibble << (half * 4);
                }
                data.WriteByte((byte)b);
            }
        }

        MemoryStream wav = new MemoryStream();
        BinaryWriter w = new BinaryWriter(wav);
        w.Write("RIFF".ToCharArray());
        w.Write((int)(4 + 28 + 12 + 8 + data.Length));
        w.Write("WAVEfmt ".ToCharArray());
        w.Write(20);
        w.Write((short)0x11);
        w.Write((short)1);
        w.Write(rate);
        w.Write(rate * BLOCKALIGN / SAMPLESPERBLOCK);
        w.Write((short)BLOCKALIGN);
        w.Write((short)4);
        w.Write((short)2);
        w.Write((short)SAMPLESPERBLOCK);
        w.Write("fact".ToCharArray());
        w.Write(4);
        w.Write(pcm.Length);
        w.Write("data".ToCharArray());
        w.Write((int)data.Length);
        data.WriteTo(wav);
        return wav.ToArray();
    }

    // Reads the chunks in any order, skipping unknown ones; mono IMA ADPCM only.
    private static short[] DecodeWAV(byte[] data, int offset, out int rate)
    {
        rate = 0;
        if (data == null || offset < 0 || offset + 12 > data.Length ||
            BitConverter.ToInt32(data, offset) != 0x46464952 || BitConverter.ToInt32(data, offset + 8) != 0x45564157)
            return null;
        int blockAlign = 0, samplesPerBlock = 0, factSamples = -1, dataPos = -1, dataLen = 0;
        bool ima = false;
        for (int pos = offset + 12; pos + 8 <= data.Length; )
        {
            string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
            int size = BitConverter.ToInt32(data, pos + 4);
            pos += 8;
            if (size < 0)
                break;
            if (id == "fmt " && size >= 16 && pos + size <= data.Length)
            {
                ima = BitConverter.ToInt16(data, pos) == 0x11 && BitConverter.ToInt16(data, pos + 2) == 1 &&
                      BitConverter.ToInt16(data, pos + 14) == 4;
                rate = BitConverter.ToInt32(data, pos + 4);
                blockAlign = BitConverter.ToUInt16(data, pos + 12);
                samplesPerBlock = size >= 20 ? BitConverter.ToUInt16(data, pos + 18) : (blockAlign - 4) * 2 + 1;
            }
            else if (id == "fact" && size >= 4 && pos + 4 <= data.Length)
                factSamples = BitConverter.ToInt32(data, pos);
            else if (id == "data")
            {
                dataPos = pos;
                dataLen = Math.Min(size, data.Length - pos);
                break;
            }
            pos += size + (size & 1);
        }
        if (!ima || dataPos < 0 || blockAlign <= 4 || rate <= 0)
            return null;

        // A block of b bytes holds at most 1 + 2 * (b - 4) samples.
        short[] pcm = new short[dataLen * 2];
        int n = 0;
        for (int block = dataPos; block + 4 <= dataPos + dataLen; block += blockAlign)
        {
            int end = Math.Min(block + blockAlign, dataPos + dataLen);
            int predictor = BitConverter.ToInt16(data, block);
            int index = Math.Clamp((int)data[block + 2], 0, 88);
            int blockStart = n;
            pcm[n++] = (short)predictor;
            for (int i = block + 4; i < end && n - blockStart + 1 < samplesPerBlock; i++)
            {
                pcm[n++] = (short)DecodeNibble(data[i] & 15, ref predictor, ref index);
                pcm[n++] = (short)DecodeNibble(data[i] >> 4, ref predictor, ref index);
            }
        }
        if (factSamples >= 0 && factSamples < n)
            n = factSamples;
        Array.Resize(ref pcm, n);
        return pcm;
    }
}
