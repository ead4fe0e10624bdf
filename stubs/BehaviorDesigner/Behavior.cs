// Stand-in for BehaviorDesigner's runtime, written from this project's calls: a Behavior with named shared
// variables that ticks its task list in Update as one repeating sequence, SharedVariable<T>, and the task types.
using System;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
    public class SharedVariable
    {
        public string Name;
        private object value;
        public virtual object GetValue() => value;
        public virtual void SetValue(object value) => this.value = value;
    }

    public class SharedVariable<T> : SharedVariable
    {
        protected T mValue;
        public T Value { get => mValue; set => mValue = value; }
        public override object GetValue() => mValue;
        public override void SetValue(object value) => mValue = (T)value;
    }

    public abstract class ExternalBehavior : ScriptableObject { }

    public class Behavior : MonoBehaviour
    {
        /// <summary>The tree, flattened: one sequence that starts over when it ends or a task fails.</summary>
        [SerializeReference] public List<Task> tasks;
        private readonly Dictionary<string, SharedVariable> variables = new Dictionary<string, SharedVariable>();
        private int current;
        private bool running, taskStarted;

        public SharedVariable GetVariable(string name) => variables.TryGetValue(name, out var v) ? v : null;

        public void SetVariableValue(string name, object value)
        {
            if (!variables.TryGetValue(name, out var v)) variables[name] = v = new SharedVariable { Name = name };
            v.SetValue(value);
        }

        /// <summary>
        /// The pause argument is ignored here, so both forms just stop ticking. In
        /// BehaviorDesigner, passing true pauses the tree so it can resume where it was.
        /// </summary>
        public void DisableBehavior(bool pause = false) => running = false;

        private void Start()
        {
            foreach (var t in tasks)
            {
                t.gameObject = gameObject;
                t.transform = transform;
                t.OnAwake();
            }
            running = true;
        }

        private void Update()
        {
            for (int steps = 0; running && steps < tasks.Count; steps++)
            {
                var task = tasks[current];
                if (!taskStarted) { taskStarted = true; task.OnStart(); }
                var status = task.OnUpdate();
                if (status == TaskStatus.Running) return;
                task.OnEnd();
                taskStarted = false;
                current = status == TaskStatus.Failure ? 0 : (current + 1) % tasks.Count;
                if (status == TaskStatus.Failure || current == 0) return;
            }
        }
    }
}

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus { Inactive, Failure, Success, Running }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskCategoryAttribute : Attribute { public TaskCategoryAttribute(string category) { } }

    public abstract class Task
    {
        public GameObject gameObject;
        public Transform transform;
        public virtual void OnAwake() { }
        public virtual void OnStart() { }
        public virtual TaskStatus OnUpdate() => TaskStatus.Success;
        public virtual void OnEnd() { }
    }

    public abstract class Action : Task { }
    public abstract class Conditional : Task { }
}
