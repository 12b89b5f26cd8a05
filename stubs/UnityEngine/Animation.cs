// Stand-in for Unity's animation: the Animator keeps its parameters; nothing is animated. A controller may list
// its states in order ("<full path> <seconds>" per line): the Animator is in each for that long, then in the last.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<(string state, float length)> states = new List<(string, float)>();
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    /// <summary>The state an Animator is in; none when its controller lists no states.</summary>
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(string state) { this.state = state; fullPathHash = state == null ? 0 : Animator.StringToHash(state); }
        readonly string state;
        public int fullPathHash { get; }
        public bool IsName(string name) => state != null && (state == name || state.EndsWith("." + name));
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly Dictionary<AvatarIKGoal, Quaternion> ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();

        RuntimeAnimatorController controller;
        float startTime;
        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; startTime = Time.time; } }
        // Enabled (a window made from its prefab, an object activated), the animator starts again from its first state.
        void OnEnable() => startTime = Time.time;
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public float humanScale => 1f;
        public int layerCount => 1;

        /// <summary>A stable hash of the name (32-bit FNV-1a of its UTF-16 code units).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) { h ^= c; h *= 16777619; }
            lock (names) names[(int)h] = name;
            return (int)h;
        }

        /// <summary>The parameters set on this Animator so far.</summary>
        public AnimatorControllerParameter[] parameters =>
            values.Keys.Select(id => new AnimatorControllerParameter { name = names.TryGetValue(id, out var n) ? n : id.ToString() }).ToArray();

        T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => values[id] = value;
        // Damped: moves toward the value by deltaTime / dampTime of the way.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            int id = StringToHash(name);
            float current = Get<float>(id);
            SetFloat(id, dampTime <= 0f ? value : Mathf.Lerp(current, value, deltaTime / dampTime));
        }
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => values[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => values[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (controller == null || controller.states.Count == 0) return default;
            float played = (Time.time - startTime) * speed;
            foreach (var (state, length) in controller.states)
            {
                if (played < length) return new AnimatorStateInfo(state);
                played -= length;
            }
            return new AnimatorStateInfo(controller.states[controller.states.Count - 1].state);
        }
        public void Update(float deltaTime) { }

        // IK goals are taken and, for rotations, kept; nothing is solved.
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRotations[goal] = goalRotation;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public Quaternion GetIKRotation(AvatarIKGoal goal) => ikRotations.TryGetValue(goal, out var q) ? q : Quaternion.identity;
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { }
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { }

        /// <summary>The child transform named after the bone (e.g. "LeftHand"), or null when there is none.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string bone = humanBoneId.ToString();
            return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.gameObject.name == bone);
        }
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
    public enum AvatarIKHint { LeftKnee, RightKnee, LeftElbow, RightElbow }
    public enum HumanBodyBones
    {
        Hips = 0, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6, Chest = 8, Neck = 9,
        LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14, LeftLowerArm = 15,
        RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftEye = 21, RightEye = 22,
    }
}
