// Stand-in for UnityEngine.Events: UnityEvent and UnityAction with working listeners, and the persistent calls a
// prefab sets (a method of a component of the target object, given the event's argument or a fixed one).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal readonly List<(Object target, string method, object argument)> persistent = new List<(Object, string, object)>();

        protected void InvokePersistent(object[] args)
        {
            foreach (var (target, method, argument) in persistent.ToArray())
            {
                var owners = target is GameObject go ? go.GetComponents<Component>().Cast<object>() : new object[] { target };
                foreach (var owner in owners)
                {
                    var m = owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(x => x.Name == method);
                    if (m == null) continue;
                    var ps = m.GetParameters();
                    var values = ps.Select((p, i) => argument is GameObject fixedObject ? fixedObject.GetComponent(p.ParameterType)
                        : argument != null ? System.Convert.ChangeType(argument, p.ParameterType)
                        : i < args.Length ? args[i] : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
                    m.Invoke(owner, values);
                    break;
                }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l();
            InvokePersistent(new object[0]);
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (var l in listeners.ToArray()) l(arg0);
            InvokePersistent(new object[] { arg0 });
        }
    }
}

namespace UnityEditor.Events
{
    // Stand-in for the editor's UnityEventTools: how a scene's event is wired to a method of a scene object, saved with
    // the scene, so that a copy of the object (Instantiate) keeps the call.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) =>
            unityEvent.persistent.Add(((UnityEngine.Object)call.Target, call.Method.Name, null));
    }
}
