// Stand-in for Unity's prefab serialization. A prefab under Resources/ is a JSON file:
//   { "name": "Window", "active": true, "tag": "Untagged",
//     "components": [ { "type": "JALVIVIK.DirtyRace.Options", "enabled": true, "fields": { "title": "Panel/Title" } } ],
//     "children": [ { "name": "Panel", ... } ] }
// An event field (e.g. a Slider's "onValueChanged") takes its persistent calls:
//   [ { "target": "", "method": "OnVolumeValueChanged" }, { "target": "Panel", "method": "OnQualityValueChanged", "argument": 1 } ]
// calling that method of a component of the target object with the event's argument, or the fixed argument; a fixed
// object argument is a path ("object": "Panel/Button"), given as the component the method takes there.
// An AnimationCurve field takes its keys as [time, value] or [time, value, inTangent, outTangent] arrays.
// A field of an object type takes a path from the prefab's root ("" for the root itself) and is bound to
// the component of the field's type there; a field of an asset type takes a Resources path. Other fields
// take their JSON value; a serializable class (or game struct) takes an object of its serialized fields. Instantiate copies a hierarchy as Unity does: serialized fields are copied and
// references inside the copied hierarchy point at the copies. A prefab variant is its base prefab with overrides (BuildFile).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    static class Prefabs
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() },
        };

        internal static GameObject Load(string file)
        {
            var binds = new List<Action>();
            PlayerLoop.assetDepth++;
            try
            {
                var root = BuildFile(file, binds);
                root.keepOnLoad = true;
                foreach (var bind in binds) bind();
                return root;
            }
            finally { PlayerLoop.assetDepth--; }
        }

        /// <summary>A ScriptableObject asset, `<path>.asset.json`: { "type": "...", "fields": { ... } }, its fields set as a prefab's;
        /// a field holding its sub-assets takes them as objects of that same form.</summary>
        internal static ScriptableObject LoadAsset(string file, Type type)
        {
            using var doc = JsonDocument.Parse(System.IO.File.ReadAllText(file));
            return Asset(doc.RootElement, type);
        }

        // An asset's own sub-assets (a material graph's nodes) stand inside its file as assets of the same form.
        static ScriptableObject Asset(JsonElement e, Type type)
        {
            var asset = ScriptableObject.CreateInstance(e.TryGetProperty("type", out var t) ? FindType(t.GetString()) : type);
            if (e.TryGetProperty("fields", out var fields))
                foreach (var f in fields.EnumerateObject()) SetMember(asset, f.Name, f.Value.Clone(), null);
            return asset;
        }

        // A prefab variant ({ "variantOf": "<Resources path>", "name": ..., "overrides": [ { "path": "Child", "type": ..., "fields": {...} } ] })
        // is its base prefab under its own name, with the fields it overrides.
        static GameObject BuildFile(string file, List<Action> binds)
        {
            using var doc = JsonDocument.Parse(System.IO.File.ReadAllText(file));
            var e = doc.RootElement;
            if (!e.TryGetProperty("variantOf", out var basePath)) return Build(e, null, binds, null);
            var root = BuildFile(System.IO.Path.Combine(Resources.Root, basePath.GetString()) + ".prefab.json", binds);
            root.name = e.GetProperty("name").GetString();
            if (e.TryGetProperty("overrides", out var overrides))
                foreach (var o in overrides.EnumerateArray())
                {
                    var path = o.GetProperty("path").GetString();
                    var component = (path == "" ? root.transform : root.transform.Find(path)).gameObject.GetComponent(FindType(o.GetProperty("type").GetString()));
                    foreach (var f in o.GetProperty("fields").EnumerateObject())
                    {
                        var (name, value) = (f.Name, f.Value.Clone());
                        binds.Add(() => SetMember(component, name, value, root));
                    }
                }
            return root;
        }

        static GameObject Build(JsonElement e, Transform parent, List<Action> binds, GameObject root)
        {
            var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject");
            root ??= go;
            if (e.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
            if (e.TryGetProperty("active", out var active) && !active.GetBoolean()) go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.TryGetProperty("components", out var components))
                foreach (var c in components.EnumerateArray())
                {
                    var typeName = c.GetProperty("type").GetString();
                    var type = FindType(typeName) ?? throw new InvalidOperationException("prefab component type not found: " + typeName);
                    var component = go.AddComponent(type);
                    SetDefaults(component);
                    if (c.TryGetProperty("enabled", out var enabled) && component is Behaviour b) b.enabled = enabled.GetBoolean();
                    if (c.TryGetProperty("fields", out var fields))
                        foreach (var f in fields.EnumerateObject())
                        {
                            var (name, value, r) = (f.Name, f.Value.Clone(), root);
                            binds.Add(() => SetMember(component, name, value, r));
                        }
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray()) Build(child, go.transform, binds, root);
            return go;
        }

        // As Unity deserializes a prefab, a serialized field of the game's scripts is never null: a string is
        // empty, an array or list has no items, a curve has no keys, a serializable class is a new instance. An array or
        // list of what Unity does not serialize (a plain class) is not serialized either: it stays null.
        static void SetDefaults(Component component)
        {
            foreach (var f in SerializedFields(component.GetType()))
            {
                var t = f.FieldType;
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.GetValue(component) != null || typeof(Object).IsAssignableFrom(t)) continue;
                if (t == typeof(string)) f.SetValue(component, "");
                else if (t.IsArray && Serialized(t.GetElementType())) f.SetValue(component, Array.CreateInstance(t.GetElementType(), 0));
                else if (t == typeof(AnimationCurve) || t == typeof(Gradient) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]))
                    || (t.IsClass && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null))
                    f.SetValue(component, Activator.CreateInstance(t));
            }
        }

        static bool Serialized(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);

        internal static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);

        static void SetMember(object target, string name, JsonElement value, GameObject root)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, all | BindingFlags.DeclaredOnly);
                var prop = type.GetProperty(name, all | BindingFlags.DeclaredOnly);
                if ((field != null ? field.GetValue(target) : prop?.GetValue(target)) is Events.UnityEventBase events)
                {
                    foreach (var call in value.EnumerateArray())
                        events.persistent.Add((Reference(call.GetProperty("target").GetString(), typeof(GameObject), root), call.GetProperty("method").GetString(),
                            call.TryGetProperty("object", out var obj) ? Reference(obj.GetString(), typeof(GameObject), root)
                            : !call.TryGetProperty("argument", out var argument) ? null : argument.ValueKind == JsonValueKind.Number ? argument.GetDouble() : (object)argument.ToString()));
                    return;
                }
                if (field != null) { field.SetValue(target, Convert(value, field.FieldType, root)); return; }
                if (prop != null && prop.CanWrite) { prop.SetValue(target, Convert(value, prop.PropertyType, root)); return; }
            }
            throw new InvalidOperationException("prefab field not found: " + target.GetType().Name + "." + name);
        }

        static object Convert(JsonElement value, Type type, GameObject root)
        {
            if (value.ValueKind == JsonValueKind.Null) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && value.ValueKind == JsonValueKind.Object) return Asset(value, type);
            if (typeof(Object).IsAssignableFrom(type)) return Reference(value.GetString(), type, root);
            if (type == typeof(AnimationCurve) && value.ValueKind == JsonValueKind.Array)
                return new AnimationCurve(value.EnumerateArray().Select(k => k.EnumerateArray().Select(n => n.GetSingle()).ToArray())
                    .Select(k => new Keyframe(k[0], k[1], k.Length > 2 ? k[2] : 0f, k.Length > 3 ? k[3] : 0f)).ToArray());
            var element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null && (typeof(Object).IsAssignableFrom(element) || IsSerializable(element)))
            {
                var items = value.EnumerateArray().Select(v => Convert(v, element, root)).ToArray();
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (var item in items) list.Add(item);
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(element, items.Length);
                list.CopyTo(array, 0);
                return array;
            }
            if (value.ValueKind == JsonValueKind.Object && IsSerializable(type))
            {
                // A serializable class: made without its constructor, its serialized fields set as Unity does.
                var obj = RuntimeHelpers.GetUninitializedObject(type);
                foreach (var f in value.EnumerateObject()) SetMember(obj, f.Name, f.Value.Clone(), root);
                return obj;
            }
            return value.Deserialize(type, options);
        }

        static bool IsSerializable(Type type) =>
            (type.IsClass || type.IsValueType && type.Assembly != typeof(Object).Assembly) && type.IsDefined(typeof(SerializableAttribute)) && type.Assembly != typeof(object).Assembly;

        static Object Reference(string path, Type type, GameObject root)
        {
            bool inScene = typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type);
            if (!inScene) return Resources.Load(path, type);
            var t = path == "" ? root.transform : root.transform.Find(path);
            if (t == null) throw new InvalidOperationException("prefab path not found: " + path);
            return type == typeof(GameObject) ? t.gameObject : t.gameObject.GetComponent(type);
        }

        /// <summary>Copies a hierarchy as Instantiate does, then wakes it as a new scene object.</summary>
        internal static GameObject Copy(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            PlayerLoop.suspended++;
            try
            {
                copy = CopyTree(original, map);
                copy.name = original.name + "(Clone)";
                copy.keepOnLoad = false;
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent, false);
            }
            finally { PlayerLoop.suspended--; }
            PlayerLoop.ActiveChanged(copy, false);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<object, object> map)
        {
            var go = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            if (original.transform is RectTransform) go.AddComponent<RectTransform>();
            CopyState(original.transform, go.transform);
            map[original] = go;
            map[original.transform] = go.transform;
            if (!original.activeSelf) go.SetActive(false);
            foreach (var c in original.components.Where(c => !(c is Transform) && !c.destroyed))
                map[c] = go.AddComponent(c.GetType());
            foreach (var child in original.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyState(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform rf && to is RectTransform rt)
            {
                rt.anchoredPosition = rf.anchoredPosition; rt.sizeDelta = rf.sizeDelta;
                rt.anchorMin = rf.anchorMin; rt.anchorMax = rf.anchorMax; rt.pivot = rf.pivot;
            }
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            foreach (var field in SerializedFields(from.GetType()))
                field.SetValue(to, CopyValue(field.GetValue(from), map));
            for (var type = from.GetType(); type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(field.GetValue(from) is Events.UnityEventBase events) || events.persistent.Count == 0) continue;
                    var copy = field.GetValue(to) as Events.UnityEventBase;
                    if (copy == null || ReferenceEquals(copy, events))
                        field.SetValue(to, copy = (Events.UnityEventBase)Activator.CreateInstance(events.GetType()));
                    foreach (var (target, method, argument) in events.persistent)
                        copy.persistent.Add((map.TryGetValue(target, out var mapped) ? (Object)mapped : target, method,
                            argument != null && map.TryGetValue(argument, out var arg) ? arg : argument));
                }
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != typeof(Behaviour) && type != typeof(Component) && type != null; type = type.BaseType)
            {
                bool engine = type.Assembly == typeof(Object).Assembly;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))))
                        yield return f;
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Object) return value;
            var type = value.GetType();
            if (value is Array array && array.Rank == 1)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (var item in (IList)value) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute)) || type.Assembly == typeof(object).Assembly) return value;
            var clone = RuntimeHelpers.GetUninitializedObject(type);
            map[value] = clone;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(clone, CopyValue(f.GetValue(value), map));
            return clone;
        }
    }
}
