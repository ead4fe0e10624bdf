using Newtonsoft.Json.Linq;
using Regret.Core.Data;
using UnityEngine;

namespace Regret.Core.ItemManagement
{
    public class Item : MonoBehaviour
    {
        public delegate void ItemUpdateHandler(Item item);

        public uint id;
        public string label;
        [TextArea]
        public string description;
        public bool pickable;
        public Vector3 positionOffset;
        public Vector3 rotationOffset;
        /// <summary>
        /// Optional swing clip put in place of "Sword And Shield Slash" while this item is used.
        /// </summary>
        public AnimationClip clip;

        // Name of the living character the trigger touched last, other than the holder.
        private string contact;

        private void OnTriggerEnter(Collider other)
        {
            CharacterData character = other.GetComponentInParent<CharacterData>();
            if (character && !character.isDead && character != GetComponentInParent<CharacterData>())
            {
                contact = character.name;
            }
        }

        public void OverrideClip(Animator animator)
        {
            if (!clip)
            {
                return;
            }
            var ac = new AnimatorOverrideController(animator.runtimeAnimatorController);
            ac["Sword And Shield Slash"] = clip;
            animator.runtimeAnimatorController = null;
            animator.runtimeAnimatorController = ac;
        }

        /// <summary>
        /// Hands out the touched character's name and attacks it once; one contact is one hit.
        /// </summary>
        public virtual void HandleUse(CharacterData characterData, out string target)
        {
            target = contact ?? "";
            if (contact != null)
            {
                characterData.ResolveTarget(contact);
                characterData.WeaponAttack();
                contact = null;
            }
        }

        public virtual JObject OnSerialize()
        {
            return new JObject(new JProperty("id", id));
        }

        public virtual Item OnDeserialize(JObject serialized)
        {
            return Instantiate(ItemManifest.instance.Get(serialized.Value<uint>("id")));
        }
    }
}
