/*
 * ScriptableObject that holds one untyped value, which Timeline clips set and read at runtime. A
 * private object field is not serialized by Unity, so the value is not saved with the asset.
 * Get<T> returns default(T) when the stored value is not a T: a stored 2.5f read as int gives 0.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Regret.Core.Timeline
{
    public class Variable : ScriptableObject
    {
        public string identifier;

        private object m_Value;

        public T Get<T>()
        {
            return m_Value is T ? (T)m_Value : default(T);
        }

        public object Get()
        {
            return m_Value;
        }

        public void Set(object value)
        {
            m_Value = value;
        }
    }
}
