// Stand-in for the Unity engine: renderers, particle systems and the animator of a headless engine (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
    }


    public class ParticleSystem : Component { }

    public struct AnimatorStateInfo
    {
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    // Plays named states of the lengths given in the prefab; time runs with Time.time and speed.
    public class Animator : Behaviour
    {
        [Serializable]
        public class State
        {
            public string name;
            public float length = 1f;
        }

        public List<State> states = new List<State>();
        public float speed = 1f;
        State m_State;
        float m_Start, m_StartNormalized;
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();


        public void Rebind()
        {
            m_Floats.Clear();
            Play(states.Count > 0 ? states[0].name : null, 0, 0f);
        }

        /// <summary>
        /// Always restarts the state at time 0; Unity's Play with only a state name leaves a state
        /// that is already playing where it is.
        /// </summary>
        public void Play(string stateName) { Play(stateName, 0, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = states.Find(s => s.name == stateName);
            if (m_State == null && stateName != null) Debug.LogWarning("Animator.Play: no state " + stateName + " on " + name);
            m_Start = Time.time;
            m_StartNormalized = normalizedTime;
        }

        public void SetFloat(string param, float value) { m_Floats[param] = value; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            if (m_State == null) return new AnimatorStateInfo();
            float t = enabled ? (Time.time - m_Start) * speed : 0f;
            return new AnimatorStateInfo
            {
                length = m_State.length,
                normalizedTime = m_StartNormalized + (m_State.length > 0 ? t / m_State.length : 1f),
            };
        }
    }
}
