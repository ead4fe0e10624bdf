/*
 * Singleton dialogue UI that also runs in the editor. SetDialogue fills in the speaker and the
 * text and shows the box. In play mode, Update hides the box every frame, so it stays visible only
 * while SetDialogue keeps showing it again. Up and down input moves a selection that carries over
 * from one dialogue to the next.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Regret.Core.Timeline
{
    [ExecuteAlways]
    public class PlotUIManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Start, so the most recently started instance wins.
        /// </summary>
        public static PlotUIManager instance;

        [Header("Dialogue")]
        public GameObject dialogueBase;
        public Text speaker;
        public Text dialogue;

        // Player Response
        private int selectedComment = 0;

        /// <summary>
        /// 用于<c>DialogueBehavior</c>唤起对话框。
        /// 返回实际选中的对话编号。
        /// </summary>
        /// <param name="speaker">角色姓名。</param>
        /// <param name="dialogues"><c>Dialogue</c>数组。</param>
        /// <param name="isPlayer">是否是玩家发言。</param>
        /// <returns>实际选中的对话编号。</returns>
        public int SetDialogue(string speaker, Dialogue[] dialogues, bool isPlayer)
        {
            dialogueBase.SetActive(true);
            this.speaker.text = speaker;
            dialogue.text = "";
            
            // Clamps the selection: with 3 lines and a selection of 5, it becomes 2. An empty
            // array leaves the selection unchanged.
            if(selectedComment >= dialogues.Length && dialogues.Length > 0)
            {
                selectedComment = dialogues.Length - 1;
            }

            if (isPlayer)
            {
                for (int i = 0; i < dialogues.Length; i++)
                {
                    if (i == selectedComment)
                    {
                        // Rich-text color tags highlight the selected choice; each line ends with
                        // a newline.
                        dialogue.text += "<color=#000066>" + dialogues[i].dialogueText + "</color>\n";
                    }
                    else
                    {
                        dialogue.text += dialogues[i].dialogueText +"\n";
                    }
                }
            }
            else if (dialogues.Length > 0)
            {
                dialogue.text = dialogues[selectedComment].dialogueText;
            }

            // With an empty array, the text stays blank and the returned index may not point at
            // any line.
            return selectedComment;
        }

        void Start()
        {
            instance = this;
        }

        void Update()
        {
            // Runs only in play mode, so the box stays visible while editing.
            if(Application.isPlaying)
                dialogueBase.SetActive(false);
        }

        /// <summary>
        /// 上下键改变当前选取的对话。
        /// </summary>
        public void OnNavigate(InputAction.CallbackContext context)
        {
            var value = context.ReadValue<Vector2>();
            if(value.y < 0)
            {
                // Moving down has no upper limit here; the next SetDialogue pulls the selection
                // back into range.
                selectedComment++;
            }
            // Moving up stops at 0.
            if(value.y > 0 && selectedComment > 0)
            { 
                selectedComment--;
            }
        }
    }
}
