// Stand-in for the engine's Material and Shader: shader properties kept by name, nothing compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		// Every name finds a shader; the same name finds the same one.
		public static Shader Find(string name)
		{
			Shader s;
			// Unity's Shader.Find gives null for a name it cannot find; this stub makes and caches
			// a new shader for any name, so a misspelt shader name still gives a shader and a
			// working material.
			if (!found.TryGetValue(name, out s))
				found[name] = s = new Shader { name = name };
			return s;
		}
	}

	// Values kept by key in lists, which the engine's Instantiate copies (it would share a dictionary).
	internal struct Values<K>
	{
		List<K> keys;
		List<object> values;

		public Values(Values<K> source)
		{
			keys = source.keys == null ? null : new List<K>(source.keys);
			values = source.values == null ? null : new List<object>(source.values);
		}

		public void Set(K key, object value)
		{
			if (keys == null)
			{
				keys = new List<K>();
				values = new List<object>();
			}
			int i = keys.IndexOf(key);
			if (i < 0)
			{
				keys.Add(key);
				values.Add(value);
			}
			else
				values[i] = value;
		}

		public bool TryGet<T>(K key, out T value)
		{
			int i = keys == null ? -1 : keys.IndexOf(key);
			bool ok = i >= 0 && values[i] is T;
			value = ok ? (T)values[i] : default(T);
			return ok;
		}

		public T Get<T>(K key)
		{
			T v;
			TryGet(key, out v);
			return v;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		Values<string> props;
		internal Renderer owner;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			props = new Values<string>(source.props);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string name, Color value)
		{
			props.Set(name, value);
		}

		public Color GetColor(string name)
		{
			return props.Get<Color>(name);
		}

		public void SetFloat(string name, float value)
		{
			props.Set(name, value);
		}

		public float GetFloat(string name)
		{
			return props.Get<float>(name);
		}

		public void SetTexture(string name, Texture value)
		{
			props.Set(name, value);
		}

		public Texture GetTexture(string name)
		{
			return props.Get<Texture>(name);
		}
	}
}
