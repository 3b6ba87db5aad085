// Stand-in for Unity's audio: sources, clips, mixers and mixer groups. Nothing is heard; each Play
// writes one line to the audio output that the host prints.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float spatialBlend;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public bool playOnAwake = true;
        public bool loop;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        [NonSerialized] float _startedAt = float.NaN;
        [NonSerialized] float _offset;

        /// <summary>Playing until Stop, or until the clip's length has passed (looping sources keep on).</summary>
        public bool isPlaying
        {
            get
            {
                if (float.IsNaN(_startedAt) || clip == null) return false;
                return loop || _offset + Time.time - _startedAt < clip.length;
            }
        }

        public float time
        {
            get => isPlaying ? (_offset + Time.time - _startedAt) % Mathf.Max(clip.length, 1e-6f) : _offset;
            set
            {
                _offset = value;
                if (!float.IsNaN(_startedAt)) _startedAt = Time.time;
            }
        }

        public void Play()
        {
            _startedAt = Time.time;
            StandIn.AudioOutput.Write(this);
        }

        public void Stop()
        {
            _startedAt = float.NaN;
            _offset = 0f;
        }

    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        [NonSerialized] readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);

        public IReadOnlyDictionary<string, float> Values => _values;
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The audio output: one line per Play, with the clip, the source's object and its mixer group.</summary>
    public static class AudioOutput
    {
        public static event Action<string> Played;

        internal static void Write(AudioSource source)
        {
            string clip = source.clip == null ? "(no clip)" : source.clip.name;
            string group = source.outputAudioMixerGroup == null ? "-" : source.outputAudioMixerGroup.name;
            Played?.Invoke($"{clip} on {source.gameObject.name} [{group}]");
        }
    }
}
