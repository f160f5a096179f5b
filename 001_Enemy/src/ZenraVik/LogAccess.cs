/*
 * Wraps an OnScreenLog with a fixed text colour, falling back to Platform.GetDefaultLog when given
 * null; Print does nothing if both are null.
 */
using UnityEngine;

namespace ZenraVik
{
	public class LogAccess
	{
		private OnScreenLog onScreenLog;
		private Color textColour;
		public LogAccess(OnScreenLog logOutput, Color ourTextColour)
		{
			onScreenLog = logOutput;
			if (onScreenLog == null)
				onScreenLog = Platform.GetDefaultLog();

			textColour = ourTextColour;
		}
		public void Print(string format, params object[] args)
		{
			if (onScreenLog != null) onScreenLog.AddFormattedString(textColour, format, args);		
		}
		
	}
}
