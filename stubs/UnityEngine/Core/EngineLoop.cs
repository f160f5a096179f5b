// Stand-in for the engine's player loop: script messages (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy),
// coroutines, Invoke and the end-of-frame destruction, run frame by frame by the host (EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class EngineLoop
	{
		class State { public bool awoken, started, enabledNow; }
		class Invocation { public MonoBehaviour target; public string method; public float due; }
		class PendingDestroy { public Object target; public float due; }

		static readonly Dictionary<Component, State> states = new Dictionary<Component, State>();
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		internal static readonly List<Exception> errors = new List<Exception>();

		static State StateOf(Component c)
		{
			State s;
			if (!states.TryGetValue(c, out s)) states[c] = s = new State();
			return s;
		}

		internal static void Activate(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || c.destroyed) return;
			State s = StateOf(c);
			if (!s.awoken)
			{
				s.awoken = true;
				behaviours.Add(b);
				Call(c, "Awake", null);
			}
			if (b.enabledFlag && !s.enabledNow && !c.destroyed && c.gameObject.activeInHierarchy)
			{
				s.enabledNow = true;
				Call(c, "OnEnable", null);
			}
		}

		internal static void Deactivate(Component c)
		{
			State s;
			if (!(c is Behaviour) || !states.TryGetValue(c, out s) || !s.enabledNow) return;
			s.enabledNow = false;
			Call(c, "OnDisable", null);
		}

		internal static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) Deactivate(c);
			StopCoroutines(co => co.owner.gameObject == go);
			for (int i = 0; i < go.transform.childCount; i++)
			{
				GameObject child = go.transform.GetChild(i).gameObject;
				if (child.activeSelf) DeactivateTree(child);
			}
		}

		internal static void Destroyed(Component c)
		{
			State s;
			if (states.TryGetValue(c, out s))
			{
				if (s.awoken) Call(c, "OnDestroy", null);
				states.Remove(c);
			}
			if (c is Behaviour) behaviours.Remove((Behaviour)c);
			StopCoroutines(co => co.owner == c);
			invocations.RemoveAll(i => i.target == c);
		}

		// ---- messages ----

		internal static object Call(object target, string name, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, arg != null);
			if (m == null) return null;
			try
			{
				object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
				// Awake and OnEnable that return IEnumerator are run as coroutines here, as Start
				// is; Unity runs only such a Start as a coroutine and reports the other two as
				// errors.
				if (result is IEnumerator && target is MonoBehaviour && (name == "Start" || name == "Awake" || name == "OnEnable"))
					StartCoroutine((MonoBehaviour)target, (IEnumerator)result);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
				return null;
			}
		}

		static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			var key = (type, name, withArg);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				MethodInfo[] candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(mi => mi.Name == name && mi.GetParameters().Length <= 1 && !mi.ContainsGenericParameters).ToArray();
				found = candidates.OrderBy(mi => withArg == (mi.GetParameters().Length == 1) ? 0 : 1).FirstOrDefault();
			}
			methods[key] = found;
			return found;
		}

		internal static void Report(Exception e)
		{
			errors.Add(e);
			Debug.LogException(e);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			try
			{
				if (!co.routine.MoveNext()) { Finish(co); return; }
			}
			catch (Exception e)
			{
				Report(e);
				Finish(co);
				return;
			}
			object current = co.routine.Current;
			co.wait = current;
			if (current is WaitForSeconds) co.resumeAt = Time.time + ((WaitForSeconds)current).seconds;
			else if (current is IEnumerator) co.wait = StartCoroutine(co.owner, (IEnumerator)current) ?? (object)null;
			co.stepFrame = Time.frameCount;
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
		}

		static void StopCoroutines(Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in coroutines.Where(which).ToList()) Finish(co);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || co.stepFrame == Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.time >= co.resumeAt;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToList())
				if (!co.done && co.owner && Ready(co, endOfFrame)) Step(co);
		}

		// ---- Invoke ----

		internal static void Invoke(MonoBehaviour target, string method, float delay)
		{
			invocations.Add(new Invocation { target = target, method = method, due = Time.time + delay });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invocations.RemoveAll(i => i.target == target && (method == null || i.method == method));
		}

		static void RunInvocations()
		{
			foreach (Invocation i in invocations.ToList())
			{
				if (!invocations.Contains(i) || Time.time < i.due) continue;
				invocations.Remove(i);
				// A method name that the script does not declare is skipped here without any
				// message, while Unity logs that the invoked method couldn't be called.
				if (i.target) Call(i.target, i.method, null);
			}
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object target, float delay)
		{
			destroyQueue.Add(new PendingDestroy { target = target, due = Time.time + delay });
		}

		static void RunDestroyQueue()
		{
			foreach (PendingDestroy d in destroyQueue.Where(d => d.due <= Time.time).ToList())
			{
				destroyQueue.Remove(d);
				if (d.target) d.target.DestroyNow();
			}
		}

		// ---- the frame ----

		static IEnumerable<Behaviour> Running()
		{
			foreach (Behaviour b in behaviours.ToArray())
			{
				State s;
				if (!b.destroyed && states.TryGetValue(b, out s) && s.enabledNow) yield return b;
			}
		}

		internal static void RunStarts()
		{
			for (int pass = 0; pass < 16; pass++)
			{
				bool any = false;
				foreach (Behaviour b in Running())
				{
					State s = states[b];
					if (s.started) continue;
					s.started = true;
					any = true;
					Call(b, "Start", null);
				}
				if (!any) break;
			}
		}

		// Only scripts running when the pass begins get the message; one switched on during it waits for the next frame.
		static void Broadcast(string message)
		{
			foreach (Behaviour b in Running().Where(r => states[r].started).ToList())
			{
				State s;
				if (states.TryGetValue(b, out s) && s.enabledNow && !b.destroyed) Call(b, message, null);
			}
		}

		internal static void Frame(float dt)
		{
			Time.Advance(dt);
			Input.NextFrame();
			SceneManagement.SceneManager.RunPendingLoads();
			RunStarts();
			RunInvocations();
			Physics.Step();
			Broadcast("Update");
			ResumeCoroutines(false);
			Broadcast("LateUpdate");
			// OnGUI is called once per frame here; Unity calls it once for each GUI event, such as
			// layout and repaint, so several times a frame.
			Broadcast("OnGUI");
			ResumeCoroutines(true);
			RunDestroyQueue();
		}

		internal static void Reset()
		{
			foreach (Object o in Object.live.ToArray()) if (o is GameObject) o.DestroyNow();
			Object.live.Clear();
			states.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invocations.Clear();
			destroyQueue.Clear();
			errors.Clear();
			Physics.touching.Clear();
		}
	}
}
