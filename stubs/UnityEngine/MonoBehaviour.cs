// Stand-in for UnityEngine.MonoBehaviour: lifecycle messages found by reflection, coroutines and
// Invoke, run by EngineLoop on simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<InvokeCall> invokes = new List<InvokeCall>();

        internal void Activate()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                Messages.Send(this, "Awake");
                EngineLoop.Track(this);
            }
            if (enabled && !onEnableCalled && gameObject.activeInHierarchy && !destroyed)
            {
                onEnableCalled = true;
                Messages.Send(this, "OnEnable");
            }
        }

        internal void Deactivate()
        {
            if (onEnableCalled)
            {
                onEnableCalled = false;
                Messages.Send(this, "OnDisable");
            }
            StopAllCoroutines();
        }

        internal void EnabledChanged()
        {
            if (!awoken || !gameObject.activeInHierarchy) return;
            if (enabled && !onEnableCalled)
            {
                onEnableCalled = true;
                Messages.Send(this, "OnEnable");
            }
            else if (!enabled && onEnableCalled)
            {
                onEnableCalled = false;
                Messages.Send(this, "OnDisable");
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

        internal Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, methodName);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return StartCoroutine(result as IEnumerator, methodName);
        }

        public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.root == routine) co.Halt();
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Halt();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.methodName == methodName) co.Halt();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray()) co.Halt();
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new InvokeCall { methodName = methodName, time = Time.time + time, repeat = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new InvokeCall { methodName = methodName, time = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke() { invokes.Clear(); }

        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.methodName == methodName); }

        public bool IsInvoking(string methodName) { return invokes.Exists(i => i.methodName == methodName); }

        public static void print(object message) { Debug.Log(message); }

        internal void RunInvokes()
        {
            foreach (InvokeCall call in invokes.ToArray())
            {
                if (call.time > Time.time || !invokes.Contains(call)) continue;
                if (call.repeat >= 0f) call.time += Math.Max(call.repeat, 0.0001f);
                else invokes.Remove(call);
                MethodInfo m = Messages.Find(GetType(), call.methodName);
                // A name with no matching method is skipped here without any message, whereas
                // Unity logs an error that the method couldn't be called.
                if (m != null) Messages.Call(this, m, null);
            }
        }
    }

    internal class InvokeCall
    {
        public string methodName;
        public float time;
        public float repeat;
    }
}
