using UnityEngine;
using UnityEngine.UI;

namespace ZenraVik
{
	/// <summary>
	/// The overlay shown while a scene loads. Once handed the load, it shows its progress as a
	/// percentage in the first Text on its object or children, until the new scene replaces it.
	/// </summary>
	public class LoadingScreen : MonoBehaviour
	{
		private AsyncOperation loadingOperation = null;
		private Text progressText = null;

		public void Initialise(AsyncOperation operation)
		{
			loadingOperation = operation;
			progressText = GetComponentInChildren<Text>(true);
			Update();
		}

		void Update()
		{
			if ((loadingOperation != null) && (progressText != null))
			{
				// A load stops at 0.9 while it waits to activate, so that counts as fully loaded.
				int percent = Mathf.RoundToInt(Mathf.Clamp01(loadingOperation.progress / 0.9f) * 100.0f);
				progressText.text = percent + "%";
			}
		}
	}
}
