/*
 * Keeps a bounded first-in first-out list of coloured text lines and draws them with Unity's
 * immediate-mode GUI. Create sets the capacity and allocates the queue; AddFormattedString formats
 * the text with string.Format and drops the oldest line when the queue is full; GUIDisplay draws
 * the newest line at the bottom and dims older ones.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ZenraVik
{
	public class LogEntry
	{
		public string		entryText;
		public Color		colour;
		public LogEntry(string text, Color col)
		{
			entryText = text;
			colour = col;
		}
	}

	public class OnScreenLog
	{
		/// <summary>
		/// Stays null when built with the public constructor, so use Create before adding or
		/// reading.
		/// </summary>
		public Queue<LogEntry> entryQueue;
		public int maxEntries;

		public OnScreenLog()
		{
			
		}
		public static OnScreenLog Create(int maxEntries)
		{
			OnScreenLog newOne = new OnScreenLog();
			newOne.maxEntries = maxEntries;
			newOne.entryQueue = new Queue<LogEntry>(maxEntries);
			
			return newOne;
		}
		public void AddFormattedString(Color colour, string format, params object[] args)
		{
			// Drops one entry only when Count equals maxEntries exactly; with maxEntries 3 and
			// three lines queued, the first line is removed before the fourth is added.
			if (entryQueue.Count == maxEntries)
			{
				entryQueue.Dequeue();
			}
			string output = string.Format(format, args);
			
			entryQueue.Enqueue(new LogEntry(output, colour));
		}
		public int NumItems
		{
			get
			{
				return entryQueue.Count;
			}
		}
		public LogEntry GetItem(int idx)
		{
			if (idx < entryQueue.Count)
			{
				// Copies the whole queue on every call; index 0 is the oldest line.
				LogEntry[] arrayForm = entryQueue.ToArray();
				return arrayForm[idx];
			}
			return null;
		}
		public LogEntry[] ToArray()
		{
			return entryQueue.ToArray();
		}
		public void Clear()
		{
			entryQueue.Clear();
		}
		
		// app-specific test code
		public void GUIDisplay(Rect area)
		{
			float rowHeight = 20;
			
			GUI.Box(area, new GUIContent());
			
			GUIStyle fontBlack = new GUIStyle();
			fontBlack.fontSize = 13;
			fontBlack.normal.textColor = new Color(1, 1, 0.8f);
			fontBlack.alignment = TextAnchor.MiddleCenter;

			GUIStyle fontBlue = new GUIStyle();
			fontBlue.fontSize = 13;
			fontBlue.normal.textColor = new Color(1, 1, 0.8f);
			fontBlue.alignment = TextAnchor.MiddleLeft;

			Rect	rc = area;

			rc.height = rowHeight;
			LogEntry[]	arrayForm = entryQueue.ToArray();
			// Reversed so the newest line is drawn first on the bottom row, each older line one
			// row higher.
			System.Array.Reverse(arrayForm);

			rc = area;
			rc.y += rc.height;		// Bottom row of window area
			rc.height = rowHeight;
			
			float fGradientOffset = 1.0f;
			foreach (LogEntry item in arrayForm)
			{
				rc.y -= rc.height;
				
				// Dividing by a growing factor dims older lines, alpha included: the first is
				// divided by 1.0, the second by 1.035, the third by 1.07.
				fontBlue.normal.textColor = item.colour / fGradientOffset;
				fGradientOffset += 0.035f;
				GUI.Label(rc, item.entryText, fontBlue);
			}
		}			
	}
}
