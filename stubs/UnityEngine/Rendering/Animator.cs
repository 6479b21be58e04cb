// Stand-in for the Unity engine's Animator: no clips play; it holds the parameters the scripts set
// (keyed by StringToHash; a trigger is a bool left set), the IK goals' position weights, root motion
// and whether the rig is humanoid, and calls OnAnimatorIK(layer 0) on its object each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftHand, RightHand }

    public enum AvatarIKHint { LeftElbow, RightElbow }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        [NonSerialized] private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        [NonSerialized] private readonly Dictionary<AvatarIKGoal, float> m_GoalWeights = new Dictionary<AvatarIKGoal, float>();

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

        public void SetFloat(int id, float value) => m_Floats[id] = value;

        public float GetFloat(string name) => m_Floats.GetValueOrDefault(StringToHash(name));

        public void SetInteger(string name, int value) => m_Ints[StringToHash(name)] = value;

        public int GetInteger(string name) => m_Ints.GetValueOrDefault(StringToHash(name));

        public void SetBool(int id, bool value) => m_Bools[id] = value;

        public bool GetBool(string name) => m_Bools.GetValueOrDefault(StringToHash(name));

        public void SetTrigger(string name) => SetBool(StringToHash(name), true);

        public void SetTrigger(int id) => SetBool(id, true);

        /// <summary>Only the goals' position weights are kept: nothing reads the rest of the IK pose.</summary>
        public void SetIKPosition(AvatarIKGoal goal, Vector3 position)
        {
        }

        public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation)
        {
        }

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_GoalWeights[goal] = value;

        public void SetIKRotationWeight(AvatarIKGoal goal, float value)
        {
        }

        public float GetIKPositionWeight(AvatarIKGoal goal) => m_GoalWeights.GetValueOrDefault(goal);

        public void SetIKHintPosition(AvatarIKHint hint, Vector3 position)
        {
        }

        public void SetIKHintPositionWeight(AvatarIKHint hint, float value)
        {
        }

        /// <summary>The IK pass of the frame's animation update.</summary>
        private void Update()
        {
            gameObject.SendMessage("OnAnimatorIK", 0);
        }
    }
}
