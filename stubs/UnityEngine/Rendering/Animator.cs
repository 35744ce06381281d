// Stand-in for Unity's Animator and its assets: parameters kept by name, the controller kept as given; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank named placeholder for an animator controller asset.</summary>
    public class RuntimeAnimatorController : Object
    {
        protected RuntimeAnimatorController() { }
    }

    /// <summary>State information handed to StateMachineBehaviour callbacks.</summary>
    public struct AnimatorStateInfo { }

    /// <summary>A script on an animator state; its callbacks run when that state is entered or left.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class Animator : Behaviour
    {
        RuntimeAnimatorController m_Controller;
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        /// <summary>Setting another controller starts it afresh: the parameters go back to their defaults.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                if (ReferenceEquals(m_Controller, value)) return;
                m_Controller = value;
                m_Bools.Clear();
                m_Floats.Clear();
                m_Ints.Clear();
            }
        }

        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(name, out v) && v; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { float v; return m_Floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetInteger(string name, int value) { m_Ints[name] = value; }
        public int GetInteger(string name) { int v; return m_Ints.TryGetValue(name, out v) ? v : 0; }

        /// <summary>A trigger is a bool that stays set until reset (no state machine consumes it here).</summary>
        public void SetTrigger(string name) { m_Bools[name] = true; }
        public void ResetTrigger(string name) { m_Bools[name] = false; }

        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }
    }
}
