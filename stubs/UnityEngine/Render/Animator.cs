// Stand-in for the engine's Animator and its info types: parameters and the played state kept as data, state time advanced each frame; no controller graph is evaluated and no clips are sampled.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash;
		public float normalizedTime;

		public bool IsName(string name)
		{
			return Animator.StringToHash(name) == shortNameHash;
		}
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip;
		public float weight;
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		Values<int> values;
		AnimatorStateInfo state;

		// The controller's declared parameters; no controller asset is read, so there are none.
		public AnimatorControllerParameter[] parameters
		{
			get { return new AnimatorControllerParameter[0]; }
		}

		public bool isInitialized
		{
			get { return isActiveAndEnabled; }
		}

		// CRC-32 of the name, so equal names always give equal ids.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (char ch in name)
			{
				crc ^= (byte)ch;
				for (int k = 0; k < 8; k++)
					crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			return (int)~crc;
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		public void SetTrigger(int id)
		{
			values.Set(id, true);
		}

		public void SetBool(string name, bool value)
		{
			SetBool(StringToHash(name), value);
		}

		public void SetBool(int id, bool value)
		{
			values.Set(id, value);
		}

		public bool GetBool(int id)
		{
			return values.Get<bool>(id);
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(StringToHash(name), value);
		}

		public void SetFloat(int id, float value)
		{
			values.Set(id, value);
		}

		// Only the state last played is known.
		public bool HasState(int layerIndex, int stateID)
		{
			return state.shortNameHash == stateID;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (state.shortNameHash != stateNameHash || !float.IsNegativeInfinity(normalizedTime))
				state.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			state.shortNameHash = stateNameHash;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return state;
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return new AnimatorClipInfo[0];
		}

		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
		{
			return new AnimatorClipInfo[0];
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		// Ends recorder playback mode, which is never entered here.
		public void StopPlayback()
		{
		}

		// States have no clip, so they count as one second long.
		void Update()
		{
			state.normalizedTime += Time.deltaTime * speed;
		}
	}
}
