/*
 * Keeps a score of hostility toward other controllers and picks the nearby living one with the
 * highest positive score. Start creates the score map and subscribes to the owner's after-attacked
 * event, so each hit adds offenseEnmity to the attacker. GetTarget registers every living
 * controller within alertRange at zero and returns the strongest positive one, or null. The map
 * exists only after Start has run.
 */
using System.Collections.Generic;
using UnityEngine;
using Regret.Core.Data;

namespace Regret.Core.Controller.AI
{
    public class EnmitySystem : MonoBehaviour
    {
        public float alertRange = 10f;
        public float insultRange;

        public float insultEnmity = 1f;
        public float offenseEnmity = 1f;

        /// <summary>
        /// Created in Start; it stays null until then, so every method below depends on Start
        /// having run first.
        /// </summary>
        public Dictionary<BasicController, float> enmities;

        [HideInInspector]
        public NPCController controller;

        // Start is called before the first frame update
        void Start()
        {
            enmities = new Dictionary<BasicController, float>();
            controller = GetComponent<NPCController>();

            controller.characterData.OnAfterBeingAttackedEvent += (FunctionalTable d) =>
            {
                Debug.Log(d.GetAttacker());
                // The attacker is resolved by GameObject name through BasicController.Find, so
                // only an object findable under that exact name gains enmity.
                var attacker = BasicController.Find(d.GetAttacker());
                if (attacker)
                    ChangeEnmity(attacker, offenseEnmity);
            };
        }

        /// <summary>
        /// Sets an absolute score, replacing any earlier value, whereas ChangeEnmity adds to it.
        /// </summary>
        public void ModifyEnmity(BasicController target, float enmity)
        {
            if (!enmities.ContainsKey(target))
            {
                enmities.Add(target, 0f);
            }
            enmities[target] = enmity;
        }

        /// <summary>
        /// Adds to the current score, starting from 0 for an unseen target; a negative amount
        /// lowers hostility.
        /// </summary>
        public void ChangeEnmity(BasicController target, float enmity)
        {
            if (!enmities.ContainsKey(target))
            {
                enmities.Add(target, 0f);
            }
            enmities[target] += enmity;
        }

        public float GetEnmity(BasicController target)
        {
            if (!enmities.ContainsKey(target))
            {
                return 0f;
            }
            return enmities[target];
        }

        /// <summary>
        /// Example: nearby A has 2 and B has 0.5, so the result is A; if every nearby score is 0 or
        /// less, the result is null.
        /// </summary>
        public BasicController GetTarget()
        {
            BasicController target = null;
            foreach (Collider collider in Physics.OverlapSphere(transform.position, alertRange))
            {
                if(collider.gameObject == gameObject)
                {
                    continue;
                }
                BasicController controller = collider.GetComponent<BasicController>();
                // Dead characters are skipped, so a corpse with high enmity is never chosen.
                if (!controller || controller.characterData.isDead)
                {
                    continue;
                }
                if(!enmities.ContainsKey(controller))
                {
                    ModifyEnmity(controller, 0f);
                }
                // A candidate replaces the current pick only when its score is strictly higher and
                // above zero, so on a tie the first collider found wins.
                if (!target || GetEnmity(target) < GetEnmity(controller))
                {
                    if(GetEnmity(controller) > 0f)
                        target = controller;
                }
            }
            return target;
        }
    }
}
