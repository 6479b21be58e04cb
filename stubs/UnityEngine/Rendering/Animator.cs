// Stand-in for the Unity engine's Animator: no clips play; it holds the parameters the scripts set
// (keyed by StringToHash; a trigger is a bool left set until reset), the IK goals, root motion and
// whether the rig is humanoid, and calls OnAnimatorIK(layer 0) on its object each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public enum AvatarIKHint { LeftKnee, RightKnee, LeftElbow, RightElbow }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        [NonSerialized] private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        [NonSerialized] private readonly Dictionary<AvatarIKGoal, (Vector3 position, Quaternion rotation, float positionWeight, float rotationWeight)> m_Goals
            = new Dictionary<AvatarIKGoal, (Vector3, Quaternion, float, float)>();
        [NonSerialized] private readonly Dictionary<AvatarIKHint, (Vector3 position, float weight)> m_Hints
            = new Dictionary<AvatarIKHint, (Vector3, float)>();

        public bool applyRootMotion { get; set; }

        /// <summary>Whether the rig is humanoid (the host sets false for a generic rig).</summary>
        public bool isHuman { get; set; } = true;

        /// <summary>FNV-1a of the name: the same name always gives the same id.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);

        public void SetFloat(int id, float value) => m_Floats[id] = value;

        public float GetFloat(string name) => GetFloat(StringToHash(name));

        public float GetFloat(int id) => m_Floats.GetValueOrDefault(id);

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);

        public void SetInteger(int id, int value) => m_Ints[id] = value;

        public int GetInteger(string name) => GetInteger(StringToHash(name));

        public int GetInteger(int id) => m_Ints.GetValueOrDefault(id);

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value) => m_Bools[id] = value;

        public bool GetBool(string name) => GetBool(StringToHash(name));

        public bool GetBool(int id) => m_Bools.GetValueOrDefault(id);

        public void SetTrigger(string name) => SetBool(name, true);

        public void SetTrigger(int id) => SetBool(id, true);

        public void ResetTrigger(string name) => SetBool(name, false);

        public void ResetTrigger(int id) => SetBool(id, false);

        public void SetIKPosition(AvatarIKGoal goal, Vector3 position) => m_Goals[goal] = m_Goals.GetValueOrDefault(goal) with { position = position };

        public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation) => m_Goals[goal] = m_Goals.GetValueOrDefault(goal) with { rotation = rotation };

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_Goals[goal] = m_Goals.GetValueOrDefault(goal) with { positionWeight = value };

        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => m_Goals[goal] = m_Goals.GetValueOrDefault(goal) with { rotationWeight = value };

        public Vector3 GetIKPosition(AvatarIKGoal goal) => m_Goals.GetValueOrDefault(goal).position;

        public float GetIKPositionWeight(AvatarIKGoal goal) => m_Goals.GetValueOrDefault(goal).positionWeight;

        public void SetIKHintPosition(AvatarIKHint hint, Vector3 position) => m_Hints[hint] = m_Hints.GetValueOrDefault(hint) with { position = position };

        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => m_Hints[hint] = m_Hints.GetValueOrDefault(hint) with { weight = value };

        /// <summary>The IK pass of the frame's animation update.</summary>
        private void Update()
        {
            gameObject.SendMessage("OnAnimatorIK", 0, SendMessageOptions.DontRequireReceiver);
        }
    }
}
