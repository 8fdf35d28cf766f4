/*
 * Settings object held by the player for an audio track metronome. The configurator overwrites
 * each field from a stored model or its fallbacks. Without that, the constructor's defaults apply.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Models;

namespace Welrazo.MultilayerAudio.Models
{
  public class AudioTrackMetronomeSettings
  {
    private bool _isLooped;
    private int _countInBars;
    /// <summary>
    /// Offset, volumes and balances are volatile, so a write on one thread is seen by the next read
    /// on another without a lock. Each access is a single read or write, so no two fields change
    /// together as one update. IsLooped and CountInBars are not volatile.
    /// </summary>
    private volatile int _audioTrackFramesOffset;
    private volatile int _audioTrackVolume;
    private volatile int _metronomeVolume;
    private volatile MetronomeSoundBalance _audioTrackBalance;
    private volatile MetronomeSoundBalance _metronomeSoundBalance;

    public bool IsLooped
    {
      get
      {
        return _isLooped;
      }
      set
      {
        _isLooped = value;
      }
    }

    public int CountInBars
    {
      get
      {
        return _countInBars;
      }
      set
      {
        _countInBars = value;
      }
    }

    public int AudioTrackFramesOffset
    {
      get
      {
        return _audioTrackFramesOffset;
      }
      set
      {
        _audioTrackFramesOffset = value;
      }
    }

    public int AudioTrackVolume
    {
      get
      {
        return _audioTrackVolume;
      }
      set
      {
        _audioTrackVolume = value;
      }
    }

    public int MetronomeVolume
    {
      get
      {
        return _metronomeVolume;
      }
      set
      {
        _metronomeVolume = value;
      }
    }

    public MetronomeSoundBalance AudioTrackBalance
    {
      get
      {
        return _audioTrackBalance;
      }
      set
      {
        _audioTrackBalance = value;
      }
    }

    public MetronomeSoundBalance MetronomeSoundBalance
    {
      get
      {
        return _metronomeSoundBalance;
      }

      set
      {
        _metronomeSoundBalance = value;
      }
    }

    /// <summary>
    /// Defaults are no loop, no count-in, zero offset, both volumes at 100 and both balances at
    /// Center.
    /// </summary>
    public AudioTrackMetronomeSettings()
    {
      _isLooped = false;
      _countInBars = 0;
      _audioTrackFramesOffset = 0;
      _audioTrackVolume = 100;
      _metronomeVolume = 100;
      _audioTrackBalance = MetronomeSoundBalance.Center;
      _metronomeSoundBalance = MetronomeSoundBalance.Center;
    }
  }

}
