// Stand-in for Unity (UnityEngine.Audio): an audio mixer keeps its exposed parameters as named floats.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>
    /// Exposed mixer parameters, set and read by name.
    /// </summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
