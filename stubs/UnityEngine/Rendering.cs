// Stand-in for the Unity engine's rendering, audio, animation and particle components: plain state
// (enabled, colours, clip playing, AnimationState values); nothing is drawn or heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width = 1, height = 1;
	}
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader in this stub, unlike Unity, which returns null when no
		/// shader has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Shader shader;
		public Texture mainTexture;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; colors = new Dictionary<string, Color>(source.colors); floats = new Dictionary<string, float>(source.floats); name = source.name; }
		internal override Object Copy() { return new Material(this); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string propertyName, Color c) { colors[propertyName] = c; }
		public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float f; return floats.TryGetValue(propertyName, out f) ? f : 0f; }
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
	}
	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		internal override Object Copy() { Mesh m = (Mesh)base.Copy(); m.vertices = (Vector3[])vertices.Clone(); return m; }
	}
	public class MeshFilter : Component { public Mesh mesh, sharedMesh; }

	public class Renderer : Component
	{
		internal bool isEnabled = true;
		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public Material[] sharedMaterials = new Material[0];
		public bool castShadows = true, receiveShadows = true;
		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
		}
		// like Unity, reading material gives this renderer its own copy
		public Material material
		{
			get
			{
				if (sharedMaterials.Length == 0) sharedMaterials = new[] { new Material((Shader)null) };
				if (!owned) { sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray(); owned = true; }
				return sharedMaterials[0];
			}
			set { sharedMaterial = value; owned = true; }
		}
		// one per material slot: a renderer without materials has none to copy
		public Material[] materials { get { if (sharedMaterials.Length > 0) { Material m = material; } return sharedMaterials; } set { sharedMaterials = value; owned = true; } }
		bool owned;
		/// <summary>
		/// The box is built from the transform's position and lossy scale, unlike Unity, which uses
		/// the mesh's extents in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		public bool isVisible { get { return isEnabled && gameObject.activeInHierarchy; } }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { public float time = 1, startWidth = 1, endWidth = 1; }
	public class LineRenderer : Renderer { }
	public class ParticleRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { public Mesh mesh; }

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth, orthographicSize = 5;
		public bool orthographic;
		public int cullingMask = -1;
		public Color backgroundColor = Color.black;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Rect rect = new Rect(0, 0, 1, 1);
		public static Camera main
		{
			get { return Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
		}
		/// <summary>
		/// This is the first enabled camera here, unlike Unity, where it is the camera currently
		/// rendering.
		/// </summary>
		public static Camera current { get { return Engine.Live<Camera>().FirstOrDefault(c => c.enabled); } }
		// a perspective projection onto the screen (pixels, y up from the bottom; z = depth)
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			// The orthographic flag and the viewport rect are ignored here, unlike Unity.
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float f = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			if (Mathf.Abs(l.z) < 1e-6f) l.z = 1e-6f;
			return new Vector3(Screen.width / 2f + l.x * f / l.z, Screen.height / 2f + l.y * f / l.z, l.z);
		}
		public Ray ScreenPointToRay(Vector3 s)
		{
			float f = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			Vector3 d = new Vector3((s.x - Screen.width / 2f) / f, (s.y - Screen.height / 2f) / f, 1f);
			return new Ray(transform.position, transform.rotation * d);
		}
		public Vector3 WorldToViewportPoint(Vector3 p) { Vector3 s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
		public Ray ViewportPointToRay(Vector3 v) { return ScreenPointToRay(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z)); }
	}
	public enum LightType { Spot, Directional, Point }
	public class Light : Behaviour
	{
		public float intensity = 1, range = 10;
		public Color color = Color.white;
		public LightType type = LightType.Point;
	}
	public class Skybox : Behaviour { public Material material; }
	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}

	public class AudioClip : Object { public float length = 1f; }
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public int priority = 128;
		public float volume = 1f, pitch = 1f, minDistance = 1, maxDistance = 500, panLevel = 1, time;
		public bool loop, mute, playOnAwake = true;
		public AudioRolloffMode rolloffMode;
		float playStart = -1;
		internal AudioClip lastOneShot;
		public bool isPlaying { get { return playStart >= 0 && clip != null && (loop || Time.time - playStart < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch))); } }
		public void Play() { playStart = Time.time; }
		/// <summary>
		/// The delay is ignored and play starts at once, unlike Unity.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		public void Stop() { playStart = -1; }
		/// <summary>
		/// Pausing forgets the position just as Stop does, unlike Unity, where Play resumes from
		/// the paused point.
		/// </summary>
		public void Pause() { playStart = -1; }
		public void PlayOneShot(AudioClip c) { lastOneShot = c; }
		public void PlayOneShot(AudioClip c, float volumeScale) { lastOneShot = c; }
		/// <summary>
		/// This does nothing here, unlike Unity, which plays the clip from a temporary source at
		/// that point.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip c, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) { }
	}

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }
	public class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode;
	}
	public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public float speed = 1f, weight, time, normalizedTime;
		public float length { get { return clip != null ? clip.length : 1f; } }
		public int layer;
		public bool enabled;
		public WrapMode wrapMode;
		public AnimationBlendMode blendMode;
		internal readonly List<Transform> mixing = new List<Transform>();
		public void AddMixingTransform(Transform mix) { mixing.Add(mix); }
		public void AddMixingTransform(Transform mix, bool recursive) { mixing.Add(mix); }
	}
	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public AnimationClip[] animations = new AnimationClip[0];
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (states.TryGetValue(name, out s)) return s;
				AnimationClip c = animations.FirstOrDefault(a => a != null && a.name == name) ?? (clip != null && clip.name == name ? clip : null);
				if (c == null) return null;
				return states[name] = new AnimationState { clip = c, name = name, wrapMode = c.wrapMode };
			}
		}
		public void AddClip(AnimationClip c, string newName) { states[newName] = new AnimationState { clip = c, name = newName, wrapMode = c.wrapMode }; }
		IEnumerable<AnimationState> All() { foreach (AnimationClip c in animations) if (c != null && this[c.name] != null) { } return states.Values.ToList(); }
		public IEnumerator GetEnumerator() { return All().GetEnumerator(); }
		public bool isPlaying { get { return All().Any(s => s.enabled && (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || s.wrapMode == WrapMode.ClampForever || s.time < s.length)); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
		public bool Play(string name, PlayMode mode)
		{
			AnimationState s = this[name];
			if (s == null) return false;
			foreach (AnimationState o in All()) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.enabled = false;
			s.enabled = true; s.time = 0; s.weight = 1;
			return true;
		}
		/// <summary>
		/// The fade length is ignored and the switch is instant, unlike Unity.
		/// </summary>
		public void CrossFade(string name) { Play(name); }
		public void CrossFade(string name, float fadeLength) { Play(name); }
		public void CrossFade(string name, float fadeLength, PlayMode mode) { Play(name, mode); }
		/// <summary>
		/// The weight is set at once and fadeLength is ignored, unlike Unity, which blends over
		/// that time.
		/// </summary>
		public void Blend(string name, float targetWeight = 1f, float fadeLength = 0.3f) { AnimationState s = this[name]; if (s != null) { s.enabled = true; s.weight = targetWeight; } }
		public AnimationState CrossFadeQueued(string name, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers) { Play(name); return this[name]; }
		/// <summary>
		/// The clip plays at once rather than after the others finish, unlike Unity's queue.
		/// </summary>
		public AnimationState PlayQueued(string name, QueueMode queue = QueueMode.CompleteOthers) { Play(name); return this[name]; }
		public void Stop() { foreach (AnimationState s in All()) s.enabled = false; }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.enabled = false; }
		public void Rewind() { foreach (AnimationState s in All()) s.time = 0; }
		public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0; }
		/// <summary>
		/// Sampling does nothing here, unlike Unity, which applies the current animation states to
		/// the transforms.
		/// </summary>
		public void Sample() { }
	}

	public class ParticleSystem : Component
	{
		public bool playOnAwake = true, loop = true, enableEmission = true;
		public float duration = 5f, startLifetime = 5f, startSpeed = 5f, startSize = 1f, emissionRate = 10f, playbackSpeed = 1f;
		public Color startColor = Color.white;
		float started = -1;
		public bool isPlaying { get { return started >= 0 && (loop || Time.time - started < duration + startLifetime); } }
		public bool isStopped { get { return !isPlaying; } }
		public void Play() { started = Time.time; }
		public void Play(bool withChildren) { Play(); }
		public void Stop() { started = -1; }
		public void Stop(bool withChildren) { Stop(); }
		public void Clear() { }
		public void Emit(int count) { if (started < 0) started = Time.time; }
		public bool IsAlive() { return isPlaying; }
		public bool IsAlive(bool withChildren) { return isPlaying; }
	}
	public class ParticleEmitter : Component
	{
		public bool emit = true, enabled = true;
		public float minSize, maxSize, minEnergy, maxEnergy, minEmission, maxEmission;
		public int particleCount;
		public void Emit() { }
		public void Emit(int count) { }
		public void ClearParticles() { }
	}
	public class ParticleAnimator : Component { public bool autodestruct; public Color[] colorAnimation = new Color[5]; }

	public static class QualitySettings
	{
		static int level = 3;
		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { level = Mathf.Clamp(index, 0, names.Length - 1); }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { SetQualityLevel(index); }
	}
	public static class RenderSettings
	{
		public static Material skybox;
		public static bool fog;
		public static Color ambientLight = Color.grey;
	}
}
