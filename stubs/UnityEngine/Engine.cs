// Stand-in for the Unity engine's player loop: scenes, prefabs, Instantiate/Destroy, the script
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, ...), coroutines and
// Invoke, in Unity's order. The host program drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Runs the imitated player loop. The host registers scenes and prefabs, then calls Frame once
	/// per frame, which runs Start, the fixed steps with physics, Update, coroutines, Invoke calls,
	/// LateUpdate, OnGUI and the end-of-frame waits, and then the queued destroys and any requested
	/// level load. Script messages are found by reflection and called by name, and coroutines are
	/// stacks of enumerators stepped until they yield a wait. A structure counter is raised on
	/// every change to objects, components, active flags and parents, so the list of live
	/// components can be reused until the next change.
	/// </summary>
	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public class WaitForFixedUpdate : YieldInstruction { }
	public class WaitForEndOfFrame : YieldInstruction { }
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
		/// <summary>
		/// In this stub progress jumps from 0 to 1 once the level has loaded, and
		/// allowSceneActivation and priority are never read. Unity reports progress during the load
		/// and holds activation at 0.9 while allowSceneActivation is false.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public bool allowSceneActivation = true;
		public int priority;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float waitUntil;
		internal bool finished;

		internal void Stop() { finished = true; owner.coroutines.Remove(this); }

		// Runs until the next yield that waits; phase says what this call may resume.
		internal void Step()
		{
			while (!finished)
			{
				if (owner.destroyed) { Stop(); return; }
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (finished) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
				wait = y;
				if (y is WaitForSeconds) waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}
	}

	public static class Engine
	{
		internal class Invocation { public string method; public float due; public float rate; }

		static readonly List<GameObject> liveObjects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<float, Object>> timedDestroys = new List<KeyValuePair<float, Object>>();
		static readonly List<Object> pendingDestroys = new List<Object>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
		static readonly Queue<Action> posted = new Queue<Action>();
		static int building;
		// Bumped after every change Live reads (objects made live or destroyed, components added or destroyed, active
		// flags, parents), so that a list it made stands till then.
		internal static int structure;
		static readonly Dictionary<Type, KeyValuePair<int, object>> liveCache = new Dictionary<Type, KeyValuePair<int, object>>();
		static string pendingLevel;
		static AsyncOperation pendingOp;
		static System.Diagnostics.Stopwatch clock;

		public static event Action FrameStart;

		internal static int loadedLevel = -1;
		internal static string loadedLevelName = "";

		// ---- host API ----
		public static void RegisterPrefab(string name, GameObject prefab) { prefabs[name] = prefab; }
		public static GameObject Prefab(string name) { GameObject p; return prefabs.TryGetValue(name, out p) ? p : null; }
		public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		internal static bool HasScene(string name) { return scenes.Any(s => s.Key == name); }
		internal static int SceneCount { get { return scenes.Count; } }
		/// <summary>Objects made inside build are prefabs: not in the scene, no scripts run.</summary>
		public static T Build<T>(Func<T> build) { building++; try { return build(); } finally { building--; } }
		public static void Post(Action a) { lock (posted) posted.Enqueue(a); }
		public static void LoadFirstScene(string name) { LoadLevelNow(name, false); }

		internal static void Created(GameObject go)
		{
			if (building > 0) { Made(go); return; }
			go.live = true;
			liveObjects.Add(go);
			structure++;
		}
		internal static IEnumerable<GameObject> LiveObjects() { return liveObjects.ToArray().Where(g => !g.destroyed); }
		// Read at once (callers run no scripts while they walk it): physics asks for it several times a step, each
		// ray once; kept till the structure changes (a list once handed out is never changed).
		internal static IEnumerable<T> Live<T>() where T : Component
		{
			KeyValuePair<int, object> cached;
			if (liveCache.TryGetValue(typeof(T), out cached) && cached.Key == structure) return (List<T>)cached.Value;
			List<T> found = new List<T>();
			for (int i = 0; i < liveObjects.Count; i++)
			{
				GameObject g = liveObjects[i];
				if (g.destroyed || !g.activeInHierarchy) continue;
				foreach (Component c in g.components)
					if (c is T && !c.destroyed) found.Add((T)c);
			}
			liveCache[typeof(T)] = new KeyValuePair<int, object>(structure, found);
			return found;
		}
		static IEnumerable<MonoBehaviour> Scripts() { return Live<MonoBehaviour>(); }

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false);
				if (t != null) return t;
			}
			return null;
		}

		// ---- components ----
		internal static Component AddComponent(GameObject go, Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(rc.type) == null) AddComponent(go, rc.type);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			FillSerialized(c);
			go.components.Add(c);
			structure++;
			if (go.live && go.activeInHierarchy && c is MonoBehaviour) Wake((MonoBehaviour)c);
			return c;
		}

		// Like Unity's serializer: no public field of a [Serializable] class, list, array or string type stays null.
		static void FillSerialized(object o)
		{
			foreach (FieldInfo f in SerializedFields(o.GetType()))
			{
				if (f.GetValue(o) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(o, "");
				else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
				else if (IsSerializableClass(t)) { object v = Activator.CreateInstance(t, true); f.SetValue(o, v); }
			}
		}
		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null && t.Assembly != typeof(object).Assembly;
		}
		static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] r;
			if (serializedFields.TryGetValue(type, out r)) return r;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Engine).Assembly;
				if (engineType && (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform))) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					// stand-in components keep all their state; game scripts only what Unity serializes
					if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					list.Add(f);
				}
			}
			return serializedFields[type] = list.ToArray();
		}

		// ---- lifecycle ----
		internal static void Activate(GameObject root)
		{
			List<GameObject> tree = root.transform.SelfAndDescendants().Select(t => t.gameObject).Where(g => !g.live).ToList();
			foreach (GameObject g in tree) { g.live = true; liveObjects.Add(g); }
			structure++;
			foreach (GameObject g in tree)
				if (g.activeInHierarchy)
					foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList()) Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Invoke(mb, "Awake");
			}
			if (mb.isEnabled && !mb.destroyed && mb.go.activeInHierarchy) Invoke(mb, "OnEnable");
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go.selfActive == value) return;
			List<GameObject> tree = go.transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
			List<bool> before = tree.Select(g => g.activeInHierarchy).ToList();
			go.selfActive = value;
			structure++;
			if (!go.live) return;
			for (int i = 0; i < tree.Count; i++)
			{
				GameObject g = tree[i];
				if (before[i] == g.activeInHierarchy) continue;
				foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
				{
					if (value) Wake(mb);
					else
					{
						if (mb.isEnabled && mb.awoken) Invoke(mb, "OnDisable");
						foreach (Coroutine c in mb.coroutines.ToList()) c.Stop();
					}
				}
			}
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b.isEnabled == value) return;
			b.isEnabled = value;
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !b.go.live || !b.go.activeInHierarchy || !mb.awoken) return;
			Invoke(mb, value ? "OnEnable" : "OnDisable");
		}

		internal static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj.destroyed) return;
			if (t > 0) { timedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj)); return; }
			if (!obj.destroyQueued) { obj.destroyQueued = true; pendingDestroys.Add(obj); }
		}

		/// <summary>
		/// Destroying a Transform here destroys its whole GameObject, while Unity refuses and logs
		/// an error asking for the GameObject to be destroyed instead.
		/// </summary>
		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			if (obj is GameObject)
			{
				GameObject go = (GameObject)obj;
				List<Transform> tree = go.transform.SelfAndDescendants().ToList();
				foreach (Transform t in tree)
					foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
						DestroyScript(mb, t.gameObject.live && t.gameObject.activeInHierarchy);
				if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
				foreach (Transform t in tree)
				{
					foreach (Component c in t.gameObject.components) c.destroyed = true;
					t.gameObject.destroyed = true;
					liveObjects.Remove(t.gameObject);
				}
				structure++;
			}
			else if (obj is Transform) DestroyNow(((Transform)obj).gameObject);
			else if (obj is Component)
			{
				Component c = (Component)obj;
				if (c is MonoBehaviour) DestroyScript((MonoBehaviour)c, c.go.live && c.go.activeInHierarchy);
				c.go.components.Remove(c);
				c.destroyed = true;
				structure++;
			}
			else obj.destroyed = true;
		}

		static void DestroyScript(MonoBehaviour mb, bool active)
		{
			if (mb.destroyed) return;
			if (active && mb.awoken && mb.isEnabled) Invoke(mb, "OnDisable");
			if (mb.awoken) Invoke(mb, "OnDestroy");
			foreach (Coroutine c in mb.coroutines.ToList()) c.Stop();
			mb.invokes.Clear();
			mb.destroyed = true;
			structure++;
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (src == null) return original.Copy();
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy;
			building++;
			try
			{
				copy = CopyTree(src, null, map);
				foreach (KeyValuePair<object, object> kv in map.ToList())
					if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map, 0);
			}
			finally { building--; }
			copy.name = src.name + "(Clone)";
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			if (building == 0) Activate(copy);
			return original is Component ? (Object)map[original] : copy;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject g = new GameObject(src.name);
			map[src] = g;
			map[src.transform] = g.transform;
			g.tag = src.tag; g.layer = src.layer; g.selfActive = src.selfActive;
			Transform st = src.transform, t = g.transform;
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				if (c is Behaviour) ((Behaviour)n).isEnabled = ((Behaviour)c).isEnabled;
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in st.children) CopyTree(child.gameObject, t, map);
			return g;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			object m;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (t.IsArray)
			{
				Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v, n = (IList)Activator.CreateInstance(t);
				foreach (object e in l) n.Add(CopyValue(e, map, depth));
				return n;
			}
			// Like Unity's serializer, also a [Serializable] class that has only constructors with parameters.
			if (t.IsClass && t.IsSerializable && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && depth < 7)
			{
				object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return v;
		}

		// ---- messages ----
		static MethodInfo[] Methods(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo[] r;
			if (methodCache.TryGetValue(key, out r)) return r;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name && !m.IsGenericMethodDefinition && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
			return methodCache[key] = list.ToArray();
		}

		static bool Fits(MethodInfo m, object[] args)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length != args.Length) return false;
			for (int i = 0; i < ps.Length; i++)
			{
				if (args[i] == null) { if (ps[i].ParameterType.IsValueType) return false; }
				else if (!ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
			}
			return true;
		}

		static object Run(Object target, MethodInfo m, object[] args)
		{
			object r;
			try { r = m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
			if (r is IEnumerator && target is MonoBehaviour) return StartCoroutine((MonoBehaviour)target, (IEnumerator)r, m.Name);
			return r;
		}

		/// <summary>Calls a method by name with these arguments (private ones too); IEnumerator results start as coroutines.</summary>
		public static object Call(Object target, string method, params object[] args)
		{
			MethodInfo m = Methods(target.GetType(), method).FirstOrDefault(x => Fits(x, args));
			if (m == null) throw new MissingMethodException(target.GetType().Name, method);
			return Run(target, m, args);
		}

		// Unity's own messages: called only where declared, never with arguments it lacks.
		static void Invoke(MonoBehaviour mb, string method, params object[] args)
		{
			if (mb.destroyed) return;
			MethodInfo m = Methods(mb.GetType(), method).FirstOrDefault(x => Fits(x, args))
				?? (args.Length > 0 ? Methods(mb.GetType(), method).FirstOrDefault(x => x.GetParameters().Length == 0) : null);
			if (m != null) Run(mb, m, m.GetParameters().Length == 0 ? new object[0] : args);
		}
		static bool Has(MonoBehaviour mb, string method) { return Methods(mb.GetType(), method).Length > 0; }

		internal static void SendMessage(IEnumerable<GameObject> targets, string method, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in targets.ToList())
			{
				if (go.destroyed || (go.live && !go.activeInHierarchy)) continue;
				foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
				{
					MethodInfo[] ms = Methods(mb.GetType(), method);
					if (ms.Length == 0 || mb.destroyed) continue;
					received = true;
					MethodInfo m = ms.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
						?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
					if (m == null)
					{
						Debug.LogError("Failed to call function " + method + " of class " + mb.GetType().Name + ": the argument " + (value == null ? "null" : value.GetType().Name) + " does not fit its parameters");
						continue;
					}
					Run(mb, m, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		/// <summary>PUN-style callback to every script on the live, active objects that declares it.</summary>
		public static void SendToAll(string method, params object[] args)
		{
			foreach (MonoBehaviour mb in Scripts().ToList())
				if (Has(mb, method)) Invoke(mb, method, args);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine c = new Coroutine { owner = owner, methodName = name, routine = routine };
			c.stack.Push(routine);
			owner.coroutines.Add(c);
			coroutines.Add(c);
			c.Step();
			return c;
		}

		static void ResumeCoroutines(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.finished) { coroutines.Remove(c); continue; }
				if (ready(c)) { c.wait = null; c.Step(); }
				if (c.finished) coroutines.Remove(c);
			}
		}

		static bool ReadyAfterUpdate(Coroutine c)
		{
			object w = c.wait;
			if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) return false;
			if (w is WaitForSeconds) return Time.time >= c.waitUntil;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is Coroutine) return ((Coroutine)w).finished;
			return true;
		}

		// ---- the frame ----
		static float fixedTime, levelStart;

		public static void Frame()
		{
			if (clock == null) { clock = System.Diagnostics.Stopwatch.StartNew(); }
			float now = (float)clock.Elapsed.TotalSeconds;
			float dt = Math.Max(0f, now - Time.realtime) ;
			Time.realtime = now;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.timeSinceLevelLoad = Time.time - levelStart;
			Time.frameCount++;

			lock (posted) while (posted.Count > 0) { Action a = posted.Dequeue(); try { a(); } catch (Exception e) { Debug.LogException(e); } }
			try { if (FrameStart != null) FrameStart(); } catch (Exception e) { Debug.LogException(e); }

			RunStarts();
			int steps = 0;
			float frameDelta = Time.deltaTime;
			while (fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				// Fixed steps beyond ten in one frame are dropped here by moving fixedTime up to
				// Time.time, whereas Unity bounds the catch-up through Time.maximumDeltaTime.
				if (++steps > 10) { fixedTime = Time.time; break; }
				fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				foreach (MonoBehaviour mb in Scripts().ToList()) if (mb.isEnabled && mb.started) Invoke(mb, "FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
				ResumeCoroutines(c => c.wait is WaitForFixedUpdate);
			}
			Time.deltaTime = frameDelta;
			foreach (MonoBehaviour mb in Scripts().ToList()) if (mb.isEnabled && mb.started) Invoke(mb, "Update");
			ResumeCoroutines(ReadyAfterUpdate);
			RunInvokes();
			// as Unity does, scripts made during Update or coroutines start before LateUpdate and OnGUI
			RunStarts();
			foreach (MonoBehaviour mb in Scripts().ToList()) if (mb.isEnabled && mb.started) Invoke(mb, "LateUpdate");
			IMGUI.RunFrame(() =>
			{
				foreach (MonoBehaviour mb in Scripts().ToList()) if (mb.isEnabled && mb.started && Has(mb, "OnGUI")) { IMGUI.ScriptStart(); Invoke(mb, "OnGUI"); }
			});
			ResumeCoroutines(c => c.wait is WaitForEndOfFrame);
			Input.EndFrame();

			foreach (KeyValuePair<float, Object> kv in timedDestroys.ToList())
				if (kv.Key <= Time.time) { timedDestroys.Remove(kv); Destroy(kv.Value, 0f); }
			while (pendingDestroys.Count > 0)
			{
				Object o = pendingDestroys[0];
				pendingDestroys.RemoveAt(0);
				DestroyNow(o);
			}
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				AsyncOperation op = pendingOp;
				pendingLevel = null; pendingOp = null;
				LoadLevelNow(level, true);
				if (op != null) op.done = true;
			}
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				List<MonoBehaviour> todo = Scripts().Where(mb => mb.isEnabled && mb.awoken && !mb.started).ToList();
				if (todo.Count == 0) return;
				foreach (MonoBehaviour mb in todo)
				{
					if (mb.started || mb.destroyed) continue;
					mb.started = true;
					Invoke(mb, "Start");
				}
			}
		}

		static void RunInvokes()
		{
			foreach (GameObject g in LiveObjects().ToList())
				foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
					foreach (Invocation i in mb.invokes.ToList())
					{
						if (mb.destroyed || i.due > Time.time || !mb.invokes.Contains(i)) continue;
						if (i.rate < 0) mb.invokes.Remove(i); else i.due += Math.Max(i.rate, 0.0001f);
						Invoke(mb, i.method);
					}
		}

		// ---- scenes ----
		internal static void RequestLevel(string name, AsyncOperation op)
		{
			if (!HasScene(name)) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
			pendingLevel = name;
			pendingOp = op;
		}
		internal static string SceneName(int index) { return index >= 0 && index < scenes.Count ? scenes[index].Key : null; }

		static void LoadLevelNow(string name, bool notify)
		{
			int index = scenes.FindIndex(s => s.Key == name);
			foreach (GameObject g in LiveObjects().Where(g => g.transform.parent == null && !g.keep).ToList()) DestroyNow(g);
			loadedLevel = index;
			loadedLevelName = name;
			levelStart = Time.time;
			Time.timeSinceLevelLoad = 0;
			List<GameObject> before = LiveObjects().ToList();
			List<GameObject> made = Build(() =>
			{
				List<GameObject> list = new List<GameObject>();
				int n = buildLog.Count;
				buildLogging = true;
				scenes[index].Value();
				buildLogging = false;
				list.AddRange(buildLog.Skip(n));
				buildLog.RemoveRange(n, buildLog.Count - n);
				return list;
			});
			foreach (GameObject g in made.Where(g => g.transform.parent == null && !g.destroyed)) Activate(g);
			if (notify) foreach (MonoBehaviour mb in Scripts().ToList()) if (Has(mb, "OnLevelWasLoaded")) Invoke(mb, "OnLevelWasLoaded", index);
		}
		static readonly List<GameObject> buildLog = new List<GameObject>();
		static bool buildLogging;
		internal static void Made(GameObject g) { if (buildLogging) buildLog.Add(g); }

		/// <summary>For tests: destroys every live object, kept ones too, with what waits on them.</summary>
		public static void Reset()
		{
			foreach (GameObject g in LiveObjects().Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
			coroutines.Clear(); timedDestroys.Clear(); pendingDestroys.Clear();
			pendingLevel = null; pendingOp = null;
			loadedLevel = -1; loadedLevelName = "";
			IMGUI.Reset();
		}

		// ---- quitting ----
		public static void Quit()
		{
			// Only OnApplicationQuit is sent in this stub. When Unity quits it also tears down the
			// scene's objects, so their OnDisable and OnDestroy run as well.
			foreach (MonoBehaviour mb in Scripts().ToList()) if (Has(mb, "OnApplicationQuit")) Invoke(mb, "OnApplicationQuit");
			PlayerPrefs.Save();
		}
	}
}
