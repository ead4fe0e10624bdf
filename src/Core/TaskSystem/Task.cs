/*
 * A task object driven by its own Fungus Flowchart, holding a title, a description, a status and
 * the block to resume from. UpdateTaskStatus runs that block from its first command, or the block
 * named "Start" when none has been recorded. EndTask unregisters the task from TaskManager and
 * destroys its GameObject.
 */
using UnityEngine;
using Fungus;

namespace Regret.Core.TaskSystem
{
    [RequireComponent(typeof(Flowchart))]
    public class Task : MonoBehaviour
    {
        public enum TaskStatus
        {
            InProgress, Succeeded, Failed, Inactive
        }

        public string title;
        public string description;

        [HideInInspector]
        public Block taskProgress;

        [HideInInspector]
        public Flowchart flowchart;

        [HideInInspector]
        public TaskStatus taskStatus;

        void Start()
        {
            // Cached here, so UpdateTaskStatus depends on Start having run first.
            flowchart = GetComponent<Flowchart>();
        }

        public void EndTask()
        {
            TaskManager.Singleton.EndTask(this);
            Destroy(gameObject);
        }

        public void UpdateTaskStatus()
        {
            if (taskProgress)
            {
                flowchart.ExecuteBlock(taskProgress, 0, null);
            }
            else
            {
                flowchart.ExecuteBlock("Start");
            }
        }
    }
}
