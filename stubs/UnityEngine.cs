// A plain stand-in for the Unity engine: only the members that src/ and the other stubs call. It keeps
// the scene's objects, calls Awake, Start and Update, runs coroutines, invokes and tweens in fixed frames,
// and draws, plays and opens nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The engine's part, called by the host alone: frames of 1/60 s and taps.
    public static class Engine
    {
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Func<bool>> tasks = new List<Func<bool>>();
        internal static double time, realTime;
        internal static int frame, loads, tapFrame;

        public static void Tap()
        {
            tapFrame = frame + 1;
        }

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds * 60); n > 0; n--)
            {
                int scene = loads;
                frame++;
                realTime += 1 / 60.0;
                time += Time.timeScale / 60.0;
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (scene == loads && b.enabled && b.gameObject.activeInHierarchy)
                    {
                        if (!b.started)
                        {
                            b.started = true;
                            Call(b, "Start");
                        }

                        Call(b, "Update");
                    }
                }

                foreach (Func<bool> task in tasks.ToArray())
                {
                    if (scene == loads && !task())
                    {
                        tasks.Remove(task);
                    }
                }

                if (scene == loads)
                {
                    DOTween.Step(Time.timeScale / 60f);
                }
            }
        }

        internal static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, args.Length == 0 ? null : args);
        }

        // A coroutine waits for what it yielded, then goes on to its next yield in a later frame.
        internal static void Wait(IEnumerator routine)
        {
            int from = frame;
            WaitForSecondsRealtime r = routine.Current as WaitForSecondsRealtime;
            // Only the two wait types are waited on. Anything else yielded, including a nested
            // IEnumerator, holds for just one frame, whereas Unity runs a yielded coroutine to its
            // end first.
            double due = r == null && routine.Current is WaitForSeconds w ? time + w.seconds - 1e-6 : 0;
            double realDue = r != null ? realTime + r.seconds - 1e-6 : 0;
            // The task never checks its behaviour's object, so a coroutine goes on after
            // SetActive(false). Unity stops an object's coroutines when the object is deactivated.
            tasks.Add(() => frame == from || time < due || realTime < realDue || Resume(routine));
        }

        private static bool Resume(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Wait(routine);
            }

            return false;
        }

        internal static void Unload()
        {
            loads++;
            behaviours.Clear();
            tasks.Clear();
            DOTween.active.Clear();
        }
    }

    public class Object
    {
        public string name;

        // Nothing that the stand-in holds needs freeing.
        public static void Destroy(Object obj)
        {
        }

        public static T Instantiate<T>(T original) where T : Component
        {
            return original.gameObject.Copy().GetComponent<T>();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in gameObject.components.ToArray())
            {
                Engine.Call(c, methodName, value == null ? new object[0] : new[] { value });
            }
        }

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Engine.Wait(routine);
            }
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            double next = Engine.time + time - 1e-6;
            Engine.tasks.Add(() =>
            {
                for (; Engine.time >= next; next += repeatRate)
                {
                    Engine.Call(this, methodName);
                }

                return true;
            });
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        private bool active = true;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes. There is no late Awake for a component added while inactive,
            // and no OnEnable or OnDisable, all of which Unity calls when activation changes.
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                Engine.behaviours.Add(b);
                if (activeInHierarchy)
                {
                    Engine.Call(b, "Awake");
                }
            }

            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // A copy with its components and children, at the original's local place and scale.
        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name) { active = active };
            foreach (Component c in components.Skip(1))
            {
                // MemberwiseClone keeps every field, so a copied component still points at the
                // original's objects, whereas Unity's Instantiate points them at the copy. The
                // clone is also never added to Engine.behaviours, so it gets no Awake, Start or
                // Update.
                Component clone = c.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Copy().transform.SetParent(copy.transform);
            }

            // The root copy has no parent, so it lands at the original's local position, and no
            // rotation is copied. Unity keeps the original's world position and rotation.
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal Transform parent;
        private List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localEulerAngles, localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // Parent rotation and scale are ignored here, unlike Unity, which applies both.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// A root object has no parent here, so this throws, whereas Unity gives the object's index
        /// among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => parent.children.IndexOf(this);

        // Keeps the world position, as Unity does.
        public void SetParent(Transform p)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            position = world;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    // Nothing reads a pivot or a rectangle: there is no renderer.
    public struct Vector2
    {
        public Vector2(float x, float y)
        {
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);

        public static Color magenta => new Color(1, 0, 1, 1);
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
    }

    public static class Input
    {
        public static bool GetMouseButtonDown(int button) => button == 0 && Engine.frame == Engine.tapFrame;
    }

    public static class Application
    {
        // Where saved data lives; the host chooses it.
        public static string persistentDataPath = "save";

        public static void OpenURL(string url)
        {
            Console.WriteLine("open " + url);
        }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Counts real time, so it runs on while the time scale is 0.
    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time)
        {
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;

        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("sound " + clip.name);
        }
    }

    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public float GetFloat(string name) => floats.GetValueOrDefault(name);

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;

        public void Render()
        {
        }
    }

    public class RenderTexture : Object
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
        }
    }

    public enum TextureFormat
    {
        RGB24
    }

    public class Texture2D : Object
    {
        public int width, height;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        private static int active;

        public static event Action<Scene> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { buildIndex = active };

        // The current scene's objects stop at once; the host builds the new one on sceneLoaded.
        public static void LoadScene(int sceneBuildIndex)
        {
            // Unity completes a load in the next frame; here the load, handler included, is
            // finished before LoadScene returns.
            Engine.Unload();
            active = sceneBuildIndex;
            sceneLoaded?.Invoke(GetActiveScene());
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1;
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}
