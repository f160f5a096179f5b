// Stand-in for the engine's UnityEngine.Audio mixer types: exposed parameter values kept by name, nothing mixed.
namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		Values<string> values;

		public bool SetFloat(string name, float value)
		{
			values.Set(name, value);
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return values.TryGet(name, out value);
		}
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer;
	}
}
