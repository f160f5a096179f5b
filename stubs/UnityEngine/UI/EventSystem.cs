// Stand-in for the engine's UnityEngine.EventSystems: EventSystem (selection, module ticking), the input modules (keyboard navigation and submit) and the handler interfaces and event data they use.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public enum MoveDirection { Left, Up, Right, Down, None }

	public interface IEventSystemHandler { }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public class BaseEventData
	{
		readonly EventSystem system;

		public BaseEventData(EventSystem eventSystem) { system = eventSystem; }

		public bool used { get; private set; }
		public void Use() { used = true; }

		public GameObject selectedObject
		{
			get { return system.currentSelectedGameObject; }
			set { system.SetSelectedGameObject(value, this); }
		}
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 moveVector;
		public MoveDirection moveDir;
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

		readonly List<BaseInputModule> modules = new List<BaseInputModule>();
		BaseInputModule module;
		GameObject selected;

		// The first enabled event system; setting one moves it to the front.
		public static EventSystem current
		{
			get { return enabledSystems.Count > 0 ? enabledSystems[0] : null; }
			set
			{
				if (enabledSystems.Remove(value)) enabledSystems.Insert(0, value);
			}
		}

		public GameObject firstSelectedGameObject { get; set; }
		public GameObject currentSelectedGameObject { get { return selected; } }
		public BaseInputModule currentInputModule { get { return module; } }
		public bool alreadySelecting { get; private set; }

		// Sends the handler call to every active and enabled behaviour on the object implementing T.
		internal static void Send<T>(GameObject target, Action<T> call) where T : class
		{
			if (target == null) return;
			foreach (Behaviour b in target.GetComponents<Behaviour>())
			{
				T handler = b as T;
				if (handler != null && b.isActiveAndEnabled) call(handler);
			}
		}

		// The active input modules on this object.
		public void UpdateModules()
		{
			modules.Clear();
			foreach (BaseInputModule m in GetComponents<BaseInputModule>())
			{
				if (m != null && m.IsActive()) modules.Add(m);
			}
		}

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

		// Deselects the old object and selects the new one, whether or not this system is enabled;
		// a call from inside a select or deselect handler is refused.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (alreadySelecting)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			alreadySelecting = true;
			try
			{
				if (selected != this.selected)
				{
					Send<IDeselectHandler>(this.selected, h => h.OnDeselect(pointer));
					this.selected = selected;
					Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
				}
			}
			finally
			{
				alreadySelecting = false;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			enabledSystems.Add(this);
			UpdateModules();
		}

		protected override void OnDisable()
		{
			ChangeModule(null);
			enabledSystems.Remove(this);
			base.OnDisable();
		}

		void ChangeModule(BaseInputModule next)
		{
			if (module == next) return;
			if (module != null) module.DeactivateModule();
			module = next;
			if (next != null) next.ActivateModule();
		}

		// Run each frame: only the current system ticks its modules, switches to the first one that
		// wants to be active (or the first supported one), and lets the current module process input.
		protected virtual void Update()
		{
			if (current != this) return;
			foreach (BaseInputModule m in modules.ToArray())
			{
				if (m != null) m.UpdateModule();
			}
			if (module != null && !modules.Contains(module)) ChangeModule(null);
			bool changed = false;
			foreach (BaseInputModule m in modules)
			{
				if (m != null && m.IsModuleSupported() && m.ShouldActivateModule())
				{
					if (module != m)
					{
						ChangeModule(m);
						changed = true;
					}
					break;
				}
			}
			if (module == null)
			{
				foreach (BaseInputModule m in modules)
				{
					if (m != null && m.IsModuleSupported())
					{
						ChangeModule(m);
						changed = true;
						break;
					}
				}
			}
			if (!changed && module != null) module.Process();
		}
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		EventSystem system;

		protected EventSystem eventSystem { get { return system; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			system = GetComponent<EventSystem>();
			if (system != null) system.UpdateModules();
		}

		protected override void OnDisable()
		{
			if (system != null) system.UpdateModules();
			base.OnDisable();
		}

		public abstract void Process();
		public virtual void UpdateModule() { }
		public virtual bool IsModuleSupported() { return true; }
		public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
		public virtual void ActivateModule() { }
		public virtual void DeactivateModule() { }

		protected virtual BaseEventData GetBaseEventData() { return new BaseEventData(eventSystem); }

		// The dominant axis of (x, y) gives the direction; below the dead zone there is none.
		protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
		{
			AxisEventData data = new AxisEventData(eventSystem);
			data.moveVector = new Vector2(x, y);
			if (new Vector2(x, y).sqrMagnitude < moveDeadZone * moveDeadZone) data.moveDir = MoveDirection.None;
			else if (Mathf.Abs(x) > Mathf.Abs(y)) data.moveDir = x > 0f ? MoveDirection.Right : MoveDirection.Left;
			else data.moveDir = y > 0f ? MoveDirection.Up : MoveDirection.Down;
			return data;
		}
	}

	// Keyboard driven: the arrow keys move the selection along the selected Selectable's navigation
	// and Return submits (clicks) the selected Button. On activation the first selected object is
	// selected if nothing is.
	public class StandaloneInputModule : BaseInputModule
	{
		public override void ActivateModule()
		{
			base.ActivateModule();
			GameObject toSelect = eventSystem.currentSelectedGameObject;
			if (toSelect == null) toSelect = eventSystem.firstSelectedGameObject;
			eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
		}

		public override void Process()
		{
			if (eventSystem == null) return;
			if (!SendMoveEventToSelectedObject()) SendSubmitEventToSelectedObject();
		}

		protected virtual Vector2 GetMoveInput()
		{
			float x = (Input.GetKeyDown(KeyCode.RightArrow) ? 1f : 0f) - (Input.GetKeyDown(KeyCode.LeftArrow) ? 1f : 0f);
			float y = (Input.GetKeyDown(KeyCode.UpArrow) ? 1f : 0f) - (Input.GetKeyDown(KeyCode.DownArrow) ? 1f : 0f);
			return new Vector2(x, y);
		}

		protected virtual bool GetSubmitInput() { return Input.GetKeyDown(KeyCode.Return); }

		protected virtual bool SendMoveEventToSelectedObject()
		{
			Vector2 move = GetMoveInput();
			AxisEventData data = GetAxisEventData(move.x, move.y, 0.6f);
			if (data.moveDir == MoveDirection.None) return false;
			EventSystem.Send<IMoveHandler>(eventSystem.currentSelectedGameObject, h => h.OnMove(data));
			return data.used;
		}

		protected virtual bool SendSubmitEventToSelectedObject()
		{
			if (!GetSubmitInput()) return false;
			BaseEventData data = GetBaseEventData();
			EventSystem.Send<ISubmitHandler>(eventSystem.currentSelectedGameObject, h => h.OnSubmit(data));
			return data.used;
		}
	}
}
