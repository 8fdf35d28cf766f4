/*
 * Reads frame rate, bit depth and channel count for a track path, choosing the reader by file
 * extension. MP3 files are opened with NLayer's MpegFile and always reported as 32-bit. WAV files
 * have their first 44 bytes parsed as a PCM header. Paths ending in .loop get zeros with type
 * LOOP. Blank or other paths get a default value whose FileType is null.
 */
using Welrazo.Helpers;
using Welrazo.MetronomeAudioTrack.Models;
using NLayer;
using System;
using System.IO;

namespace Welrazo.MetronomeAudioTrack.Engine
{
  public class AudioTrackAudioParametersReader : IAudioTrackAudioParametersReader
  {
    public AudioTrackAudioParameters ReadAudioParameters(string filePath)
    {
      if (string.IsNullOrWhiteSpace(filePath))
        return new AudioTrackAudioParameters();

      // The path is joined to the user's documents folder. Path.Combine returns a rooted path
      // unchanged, so absolute paths still work.
      string realAudioTrackPath = Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.MyDocuments), filePath);

      // The match ignores case, so a file named track.Mp3 takes the MP3 branch.
      string fileExtension = Path.GetExtension(filePath).ToUpperInvariant();

      switch (fileExtension)
      {
        case ".MP3":
          return ReadMp3AudioParameters(realAudioTrackPath);

        case ".WAV":
          return ReadWavAudioParameters(realAudioTrackPath);

        case ".LOOP":
          return new AudioTrackAudioParameters(0, 0, 0, "LOOP");

        default:
          return new AudioTrackAudioParameters();
      }
    }

    private AudioTrackAudioParameters ReadMp3AudioParameters(string realAudioTrackPath)
    {
      using (MpegFile mpegFile = new MpegFile(realAudioTrackPath))
      {
        return new AudioTrackAudioParameters(mpegFile.SampleRate, 32, mpegFile.Channels, "MP3");
      }
    }

    private AudioTrackAudioParameters ReadWavAudioParameters(string realAudioTrackPath)
    {
      byte[] headerBytesHolder = new byte[44];

      using (FileStream fileStreamReader = File.Open(realAudioTrackPath, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        fileStreamReader.Read(headerBytesHolder, 0, headerBytesHolder.Length);
      }

      (int frameRate, int bitDepth, int channelCount) = AudioDataOperations.ReadPcmDataHeaders(headerBytesHolder);
      return new AudioTrackAudioParameters(frameRate, bitDepth, channelCount, "WAV");
    }

   
  }
}
