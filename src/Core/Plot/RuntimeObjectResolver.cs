/*
 * Helpers that Fungus flowcharts call to reach objects and systems found only at runtime.
 */
using UnityEngine;
using Fungus;

using Regret.Core.TaskSystem;
using Regret.Core.Controller;

namespace Regret.Core.Plot
{
    /// <summary>
    /// 在张开Fungus链图之前确定Runtime物件。
    /// 大多数时候，应让访问的对象在链图中成为属性。
    /// 但是有些时候，必须在运行时找到他们才行。
    /// </summary>
    public class RuntimeObjectResolver : MonoBehaviour
    {
        public void ResolveObject(string reference)
        {
            // Stores the first GameObject whose name matches reference, or null when none is
            // found, in the flowchart variable "ResolvedObject".
            GetComponent<Flowchart>().SetGameObjectVariable("ResolvedObject", GameObject.Find(reference));
        }

        public void Call(string reference, string method)
        {
            // Does nothing when no GameObject with that name exists.
            GameObject.Find(reference)?.SendMessage(method);
        }

        public void OverrideInteraction(string character)
        {
        }

        public void AssignTask(Task task)
        {
            TaskManager.Singleton.GetTask(task);
        }

        /// <summary>
        /// 取走物品。
        /// </summary>
        /// <param name="id">物品id。</param>
        /// <param name="count">物品个数。</param>
        /// <returns>能取走的物品个数。</returns>
        public int TakeItem(int id, int count)
        {
            // Forwards to the player's inventory; the int id is cast to uint and the return value
            // counts the units that were actually taken.
            return PlayerController.singleton.inventory.TakeItem((uint)id, count);
        }

        public void GiveItem(int id)
        {
            PlayerController.singleton.inventory.GetItem((uint)id);
        }
    }
}
