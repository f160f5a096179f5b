// Stand-in for the InControl input library: one attached device whose controls follow the keyboard through UnityEngine.Input.GetKey, updated once per frame (Time.frameCount) when first read. A test can set any control's value (InputControl.SetValue) and attach devices.
// Keyboard mapping of the stand-in device:
//   Arrow keys        DPadUp/Down/Left/Right and LeftStickUp/Down/Left/Right
//   W / S / A / D     RightStickUp / Down / Left / Right
//   Return            Action1 (select)
//   Escape            Action2 (back) and Back
//   X / Y             Action3 / Action4
//   Space             RightTrigger (fire)
//   Left Shift        LeftTrigger (disengage)
//   Q / E             LeftBumper / RightBumper
//   P                 Start and Menu
//   Tab               Select and View
//   O                 Options
//   Z / C             LeftStickButton / RightStickButton
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	public enum InputControlType
	{
		None,
		LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
		RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
		DPadUp, DPadDown, DPadLeft, DPadRight,
		LeftTrigger, RightTrigger, LeftBumper, RightBumper,
		Action1, Action2, Action3, Action4,
		Back, Start, Select, Options, Menu, Share, View, TouchPadTap
	}

	public class InputControl
	{
		public static readonly InputControl Null = new InputControl(null, false, false);

		readonly InputDevice device;
		internal KeyCode[] keys = new KeyCode[0];
		float value, lastValue;
		float? setValue;

		public bool IsButton { get; private set; }
		public bool IsAnalog { get; private set; }

		internal InputControl(InputDevice device, bool isButton, bool isAnalog)
		{
			this.device = device;
			IsButton = isButton;
			IsAnalog = isAnalog;
		}

		void Poll()
		{
			if (device != null)
			{
				device.UpdateIfNeeded();
			}
		}

		public float Value { get { Poll(); return value; } }
		public float RawValue { get { return Value; } }
		public bool IsPressed { get { return Value > 0.5f; } }
		public bool WasPressed { get { return IsPressed && lastValue <= 0.5f; } }
		public bool WasReleased { get { return !IsPressed && lastValue > 0.5f; } }

		// For tests: holds the control at this value (0..1) from now on, over the keyboard; WasPressed/WasReleased compare with the previous frame.
		public void SetValue(float v)
		{
			Poll();
			setValue = v;
			value = v;
		}

		internal void Update(float sampled)
		{
			lastValue = value;
			value = setValue ?? sampled;
		}

		internal float Sample()
		{
			foreach (KeyCode k in keys)
			{
				if (Input.GetKey(k))
				{
					return 1f;
				}
			}
			return 0f;
		}

		public static implicit operator bool(InputControl control)
		{
			return control.IsPressed;
		}
	}

	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice("None");

		readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();
		int lastFrame = -1;

		public string Name { get; protected set; }
		public string Meta { get; protected set; }
		public bool IsAttached { get; internal set; }
		public float LeftMotor { get; private set; }
		public float RightMotor { get; private set; }
		public InputControl AnyButton { get; private set; }

		public InputDevice(string name)
		{
			Name = name;
			Meta = name;
			AnyButton = new InputControl(this, true, false);
		}

		// Adds a control that follows the keys given.
		public InputControl AddControl(InputControlType target, bool isAnalog, params KeyCode[] keys)
		{
			InputControl c = new InputControl(this, !isAnalog, isAnalog);
			c.keys = keys;
			controls[target] = c;
			return c;
		}

		public InputControl GetControl(InputControlType controlType)
		{
			InputControl c;
			return controls.TryGetValue(controlType, out c) ? c : InputControl.Null;
		}

		public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
		public InputControl LeftBumper { get { return GetControl(InputControlType.LeftBumper); } }
		public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }

		public void Vibrate(float leftMotor, float rightMotor)
		{
			LeftMotor = leftMotor;
			RightMotor = rightMotor;
		}

		// Samples every control once per frame; AnyButton is held while any button control is.
		internal void UpdateIfNeeded()
		{
			int frame = Time.frameCount;
			if (frame == lastFrame)
			{
				return;
			}
			lastFrame = frame;
			bool any = false;
			foreach (InputControl c in controls.Values)
			{
				c.Update(c.Sample());
				any |= c.IsButton && c.IsPressed;
			}
			AnyButton.Update(any ? 1f : 0f);
		}

		internal static InputDevice Keyboard()
		{
			InputDevice d = new InputDevice("Keyboard");
			d.AddControl(InputControlType.DPadUp, false, KeyCode.UpArrow);
			d.AddControl(InputControlType.DPadDown, false, KeyCode.DownArrow);
			d.AddControl(InputControlType.DPadLeft, false, KeyCode.LeftArrow);
			d.AddControl(InputControlType.DPadRight, false, KeyCode.RightArrow);
			d.AddControl(InputControlType.LeftStickUp, true, KeyCode.UpArrow);
			d.AddControl(InputControlType.LeftStickDown, true, KeyCode.DownArrow);
			d.AddControl(InputControlType.LeftStickLeft, true, KeyCode.LeftArrow);
			d.AddControl(InputControlType.LeftStickRight, true, KeyCode.RightArrow);
			d.AddControl(InputControlType.RightStickUp, true, KeyCode.W);
			d.AddControl(InputControlType.RightStickDown, true, KeyCode.S);
			d.AddControl(InputControlType.RightStickLeft, true, KeyCode.A);
			d.AddControl(InputControlType.RightStickRight, true, KeyCode.D);
			d.AddControl(InputControlType.Action1, false, KeyCode.Return);
			d.AddControl(InputControlType.Action2, false, KeyCode.Escape);
			d.AddControl(InputControlType.Back, false, KeyCode.Escape);
			d.AddControl(InputControlType.Action3, false, KeyCode.X);
			d.AddControl(InputControlType.Action4, false, KeyCode.Y);
			d.AddControl(InputControlType.RightTrigger, true, KeyCode.Space);
			d.AddControl(InputControlType.LeftTrigger, true, KeyCode.LeftShift);
			d.AddControl(InputControlType.LeftBumper, false, KeyCode.Q);
			d.AddControl(InputControlType.RightBumper, false, KeyCode.E);
			d.AddControl(InputControlType.Start, false, KeyCode.P);
			d.AddControl(InputControlType.Menu, false, KeyCode.P);
			d.AddControl(InputControlType.Select, false, KeyCode.Tab);
			d.AddControl(InputControlType.View, false, KeyCode.Tab);
			d.AddControl(InputControlType.Options, false, KeyCode.O);
			d.AddControl(InputControlType.LeftStickButton, false, KeyCode.Z);
			d.AddControl(InputControlType.RightStickButton, false, KeyCode.C);
			return d;
		}
	}

	public static class InputManager
	{
		static readonly List<InputDevice> devices = new List<InputDevice>();

		public static event Action<InputDevice> OnDeviceDetached;

		static InputManager()
		{
			AttachDevice(InputDevice.Keyboard());
		}

		public static ReadOnlyCollection<InputDevice> Devices { get { return devices.AsReadOnly(); } }

		// The last attached device; InputDevice.Null (not attached) when there is none.
		public static InputDevice ActiveDevice { get { return devices.Count > 0 ? devices[devices.Count - 1] : InputDevice.Null; } }

		public static void AttachDevice(InputDevice device)
		{
			if (!devices.Contains(device))
			{
				device.IsAttached = true;
				devices.Add(device);
			}
		}
	}
}
