// Stand-in for the game engine (UnityEngine): objects, components and coroutines, with one call that
// steps a frame. Not the engine; only what the mod and the start use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>There are no scenes here to unload, so every object already stays.</summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public enum HideFlags { None, HideAndDontSave }

    public sealed class GameObject : Object
    {
        public HideFlags hideFlags;

        /// <summary>Creates the component on this object and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { gameObject = this };
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }

        public void StartCoroutine(IEnumerator routine) => CoroutineRunner.Start(routine);
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> Predicate;

        public WaitUntil(Func<bool> predicate) => Predicate = predicate;
    }

    /// <summary>No real time passes here: it holds for one frame.</summary>
    public sealed class WaitForSeconds
    {
        public WaitForSeconds(float seconds) { }
    }

    /// <summary>
    /// Runs coroutines as the engine does: a started routine runs at once up to its first yield, then one
    /// step a frame. A yielded IEnumerator runs nested; a WaitUntil holds until its condition is true.
    /// </summary>
    public static class CoroutineRunner
    {
        static readonly List<Stack<IEnumerator>> running = new();

        internal static void Start(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            running.Add(stack);
            Advance(stack);
        }

        /// <summary>Steps every running coroutine by one frame; says whether any of them moved.</summary>
        public static bool StepFrame()
        {
            bool moved = false;
            foreach (var stack in running.ToList())
            {
                if (stack.Peek().Current is WaitUntil wait && !wait.Predicate())
                    continue;
                moved = true;
                Advance(stack);
            }
            return moved;
        }

        static void Advance(Stack<IEnumerator> stack)
        {
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext())
                    stack.Pop();
                else if (stack.Peek().Current is IEnumerator nested)
                    stack.Push(nested);
                else
                    return;
            }
            running.Remove(stack);
        }
    }
}
