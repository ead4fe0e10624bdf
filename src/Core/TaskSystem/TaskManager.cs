/*
 * Scene-persistent singleton that holds the running task instances. Update ends every task whose
 * status is Succeeded or Failed. Ending a task unregisters it and disables the FlowchartPriority
 * components under it, but does not destroy it; Task.EndTask adds the destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Regret.Core.Plot;

namespace Regret.Core.TaskSystem
{
    public class TaskManager : MonoBehaviour
    {
        [HideInInspector]
        public List<Task> tasks;

        public static TaskManager Singleton { get; private set; }

        void Start()
        {
            // A second manager destroys its whole GameObject, leaving the first one as Singleton.
            if (Singleton)
            {
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);
            Singleton = this;
        }

        void Update()
        {
            // Finished tasks are collected first, because EndTask removes from tasks and would
            // break the foreach.
            var tmp = new Queue<Task>();
            foreach (var t in tasks)
            {
                if (t.taskStatus == Task.TaskStatus.Succeeded
                    || t.taskStatus == Task.TaskStatus.Failed)
                {
                    tmp.Enqueue(t);
                }
            }

            while (tmp.Count > 0)
            {
                EndTask(tmp.Dequeue());
            }
        }

        public void GetTask(Task task)
        {
            // Registers a new instance instead of the passed prefab, so each call adds a separate
            // copy.
            var t = Instantiate(task.gameObject).GetComponent<Task>();
            tasks.Add(t);
        }

        public void EndTask(Task task)
        {
            tasks.Remove(task);
            var priorities = task
                .GetComponentsInChildren<FlowchartPriority>();
            foreach (var p in priorities)
            {
                // Disabled, not destroyed, so the components remain in place but are switched off.
                p.enabled = false;
            }
        }
    }
}
