/*
 * Stand-in for Unity's player loop (host driver, no Unity counterpart by this name). Each frame it
 * advances Time, calls Update on every live MonoBehaviour in creation order, steps coroutines
 * (one step a frame, WaitForSeconds and nested routines honoured) and runs the IMGUI passes that
 * call OnGUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private sealed class Routine
        {
            public MonoBehaviour Owner;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public Coroutine Handle;
            public float WaitUntil;
            public Coroutine WaitFor;
        }

        private static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static readonly List<Routine> Routines = new List<Routine>();

        public static IEnumerable<MonoBehaviour> Behaviours => Live.Where(IsRunning).ToList();

        internal static void Register(MonoBehaviour mb) => Live.Add(mb);

        private static bool IsRunning(MonoBehaviour mb) => mb && mb.enabled && mb.gameObject.activeInHierarchy;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { Owner = owner, Handle = new Coroutine() };
            r.Stack.Push(routine);
            Routines.Add(r);
            Step(r);
            return r.Handle;
        }

        internal static void StopAll(MonoBehaviour owner) => Routines.RemoveAll(r => ReferenceEquals(r.Owner, owner));

        /// <summary>Host hook: runs one frame of dt seconds.</summary>
        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;
            Time.frameCount++;
            Input.BeginFrame();

            Live.RemoveAll(mb => !mb);
            foreach (MonoBehaviour mb in Live.ToList())
            {
                if (IsRunning(mb)) Object.CallMessage(mb, "Update");
            }

            foreach (Routine r in Routines.ToList())
            {
                // A routine stops only when its owner is destroyed; Unity also stops it when the
                // owner's GameObject is deactivated.
                if (!r.Owner) { Routines.Remove(r); continue; }
                if (r.WaitFor != null && !r.WaitFor.Done) continue;
                if (Time.time < r.WaitUntil) continue;
                Step(r);
            }

            GuiLoop.Run(() =>
            {
                foreach (MonoBehaviour mb in Live.ToList())
                {
                    if (IsRunning(mb)) Object.CallMessage(mb, "OnGUI");
                }
            });
            Input.EndFrame();
        }

        private static void Step(Routine r)
        {
            r.WaitFor = null;
            r.WaitUntil = 0f;
            while (r.Stack.Count > 0)
            {
                IEnumerator top = r.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch { Finish(r); throw; }
                if (!more) { r.Stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        r.Stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        r.WaitUntil = Time.time + w.Seconds;
                        return;
                    case Coroutine c:
                        r.WaitFor = c;
                        return;
                    default:
                        return;
                }
            }
            Finish(r);
        }

        private static void Finish(Routine r)
        {
            r.Handle.Done = true;
            Routines.Remove(r);
        }
    }
}
