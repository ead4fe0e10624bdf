/*
 * Fungus commands for task flowcharts. CheckStatus has the enclosing Task re-run its progress
 * block, then reads the resulting status and jumps to the block assigned to that status, stopping
 * its own block. When no block is assigned for the status, it falls through with Continue.
 * SetProgress writes a status onto the Task and records its own block as the place where the next
 * status check resumes.
 */
using Fungus;
using UnityEngine;

namespace Regret.Core.TaskSystem
{
    [CommandInfo("Regret",
                 "Check Task Status",
                 "")]
    public class CheckStatus : Command, IBlockCaller, IStringLocationIdentifier
    {
        [Tooltip("任务正在进行时执行的流程块")]
        public BlockReference inProgress;

        [Tooltip("任务成功时执行的流程块")]
        public BlockReference succeeded;

        [Tooltip("任务失败时执行的流程块")]
        public BlockReference failed;

        [Tooltip("任务未开始时执行的流程块")]
        public BlockReference inactive;


        /// <summary>
        /// Reports whether the given block is one of the four branch targets this command can
        /// start.
        /// </summary>
        public bool MayCallBlock(Block block)
        {
            return (block == inProgress.block || block == succeeded.block
                || block == failed.block || block == inactive.block);
        }

        public override void OnEnter()
        {
            var task = GetComponentInParent<Task>();
            // Runs the saved progress block, or the "Start" block when none is saved; the switch
            // reads whatever status has been set by the time this call returns.
            task.UpdateTaskStatus();
            switch (task.taskStatus)
            {
                case Task.TaskStatus.InProgress:
                    if (inProgress.block)
                    {
                        // Starting the target and stopping the parent block hands control over
                        // instead of running both blocks.
                        inProgress.block.StartExecution();
                        StopParentBlock();
                        return;
                    }
                    break;
                case Task.TaskStatus.Succeeded:
                    if (succeeded.block)
                    {
                        succeeded.block.StartExecution();
                        StopParentBlock();
                        return;
                    }
                    break;
                case Task.TaskStatus.Failed:
                    if (failed.block)
                    {
                        failed.block.StartExecution();
                        StopParentBlock();
                        return;
                    }
                    break;
                case Task.TaskStatus.Inactive:
                    if (inactive.block)
                    {
                        inactive.block.StartExecution();
                        StopParentBlock();
                        return;
                    }
                    break;
            }

            // Reached when the branch for the current status has no block assigned.
            Continue();
        }
    }

    [CommandInfo("Regret",
                 "Set Task Progress",
                 "")]
    public class SetProgress : Command
    {
        public Task.TaskStatus taskStatus;

        public override void OnEnter()
        {
            // Looks for the Task on this command's own GameObject, whereas CheckStatus searches
            // the parents as well.
            var task = GetComponent<Task>();
            task.taskStatus = taskStatus;
            // The next UpdateTaskStatus runs this block from its first command instead of "Start".
            task.taskProgress = ParentBlock;
            Continue();
        }
    }
}
