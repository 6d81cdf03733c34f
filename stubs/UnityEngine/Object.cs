// Stand-in for the Unity engine (not the engine): Object, MonoBehaviour and the player loop
// that calls the scripts' Awake, Start and Update and resumes their coroutines frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Removes the script and its coroutines at once and drops a texture's pixels, while Unity
        /// delays destruction until after the current frame's Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Player.Remove(obj);
            if (obj is Texture2D t)
            {
                t.pixels = null;
            }
        }

        /// <summary>
        /// A shallow copy: the clone shares reference fields such as a texture's pixel array, while
        /// Unity's Instantiate gives an independent object.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            return (Object)original.MemberwiseClone();
        }
    }

    public class MonoBehaviour : Object
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine)
        {
            Player.Run(new Player.Routine { owner = this, body = routine });
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    /// <summary>The player's part: the host adds scripts, presses keys and runs frames.</summary>
    public static class Player
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
        }

        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        internal static KeyCode? pressed, current;

        /// <summary>
        /// Awake waits for the next Frame here, whereas Unity calls Awake inside AddComponent.
        /// </summary>
        public static T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T script = new T();
            scripts.Add(script);
            return script;
        }

        /// <summary>Presses a key for the next frame only.</summary>
        public static void PressKey(KeyCode key)
        {
            pressed = key;
        }

        public static bool RoutinesWaiting => routines.Count > 0;

        public static void Frame()
        {
            current = pressed;
            pressed = null;
            List<Routine> due = new List<Routine>(routines);
            foreach (MonoBehaviour script in scripts.ToArray())
            {
                if (!script.awoken)
                {
                    script.awoken = true;
                    Call(script, "Awake");
                }
                if (!script.started && scripts.Contains(script))
                {
                    script.started = true;
                    Call(script, "Start");
                }
                if (scripts.Contains(script))
                {
                    Call(script, "Update");
                }
            }
            foreach (Routine r in due)
            {
                if (routines.Contains(r) && !(r.body.Current is WWW w && !w.isDone))
                {
                    Step(r);
                }
            }
            current = null;
        }

        internal static void Run(Routine r)
        {
            routines.Add(r);
            Step(r);
        }

        internal static void Remove(Object obj)
        {
            scripts.Remove(obj as MonoBehaviour);
            routines.RemoveAll(r => r.owner == obj);
        }

        static void Step(Routine r)
        {
            try
            {
                if (!r.body.MoveNext())
                {
                    routines.Remove(r);
                }
            }
            catch (Exception e)
            {
                routines.Remove(r);
                Debug.LogError(e);
            }
        }

        static void Call(MonoBehaviour script, string name)
        {
            MethodInfo m = script.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                m?.Invoke(script, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
