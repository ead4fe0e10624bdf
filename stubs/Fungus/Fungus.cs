// Stand-in for Fungus, written from this project's calls: a Flowchart's Blocks and Commands are components on its
// GameObject; a Block runs its commands in order, each going on with Continue or stopping the block.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fungus
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandInfoAttribute : Attribute
    {
        public CommandInfoAttribute(string category, string commandName, string helpText) { }
    }

    public interface IBlockCaller
    {
        bool MayCallBlock(Block block);
    }

    public interface IStringLocationIdentifier { }

    [Serializable]
    public struct BlockReference
    {
        public Block block;
    }

    public class Flowchart : MonoBehaviour
    {
        private readonly Dictionary<string, GameObject> gameObjectVariables = new Dictionary<string, GameObject>();

        public void SetGameObjectVariable(string key, GameObject value) => gameObjectVariables[key] = value;
        public GameObject GetGameObjectVariable(string key) => gameObjectVariables.TryGetValue(key, out var v) ? v : null;

        public Block FindBlock(string blockName) => GetComponents<Block>().FirstOrDefault(b => b.blockName == blockName);

        public bool ExecuteBlock(string blockName)
        {
            var block = FindBlock(blockName);
            return block && ExecuteBlock(block);
        }

        public bool ExecuteBlock(Block block, int commandIndex = 0, Action onComplete = null)
        {
            block.Execute(commandIndex, onComplete);
            return true;
        }

        /// <summary>Starts every block, in every flowchart, that listens for the message.</summary>
        public static void BroadcastFungusMessage(string messageName)
        {
            foreach (var block in FindObjectsOfType<Block>().Where(b => b.message == messageName).ToList())
                block.StartExecution();
        }
    }

    public class Block : MonoBehaviour
    {
        public string blockName = "New Block";
        /// <summary>The message this block listens for (its MessageReceived handler), or empty.</summary>
        public string message;
        public List<Command> commandList;
        private int activeIndex = -1;
        private Action onComplete;

        public void StartExecution() => Execute(0, null);

        /// <summary>
        /// This stub runs the block inside the call, with each Continue calling the next OnEnter
        /// directly. Fungus instead runs Block.Execute as a coroutine.
        /// </summary>
        public void Execute(int commandIndex, Action onComplete)
        {
            this.onComplete = onComplete;
            Run(commandIndex);
        }

        internal void Run(int index)
        {
            if (index >= commandList.Count) { Stop(); return; }
            activeIndex = index;
            var command = commandList[index];
            command.ParentBlock = this;
            command.OnEnter();
        }

        internal void Continue(Command command)
        {
            if (activeIndex >= 0 && commandList[activeIndex] == command) Run(activeIndex + 1);
        }

        public void Stop()
        {
            bool wasRunning = activeIndex >= 0;
            activeIndex = -1;
            var done = onComplete;
            onComplete = null;
            if (wasRunning) done?.Invoke();
        }
    }

    public abstract class Command : MonoBehaviour
    {
        public Block ParentBlock { get; set; }
        public virtual void OnEnter() => Continue();
        public void Continue() => ParentBlock?.Continue(this);
        public void StopParentBlock() => ParentBlock?.Stop();
    }
}
