/*
 * Keeps a character's level, experience, stats and active effects as a Unity component and drives
 * its per-frame combat cycle. Update rebuilds the frame copy of the stat table from the Growth
 * curves at the current level, runs every effect, then raises OnUpdateEvent. LateUpdate checks
 * health, may start the death coroutine, and writes clamped health back into the persistent table.
 * An attack starts in WeaponAttack on the attacker, which merges AttackManifest temp values into
 * the target's frame table and then calls the target's GotWeaponAttack. Characters find each other
 * by GameObject name through Find, which only returns living ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Regret.Core.EffectManagement;
using Regret.Utility;
using System.Threading.Tasks;
using System;

namespace Regret.Core.Data
{
    public class CharacterData : MonoBehaviour
    {
        public Growth growth;
        public int level;
        [SerializeField]
        float experience;
        /// <summary>
        /// Setting experience recomputes level through Growth.GetLevel; assigning the backing field
        /// directly, as Start does, leaves level unchanged.
        /// </summary>
        public float Experience
        {
            get => experience;
            set
            {
                experience = value;
                level = growth.GetLevel(experience);
            }
        }
        public FunctionalTable data;

        /// <summary>
        /// Set true at the end of Update and cleared at the start of LateUpdate; Kill spins until
        /// it is true before writing Health.
        /// </summary>
        bool isInUpdateLoop = false;

        [HideInInspector]
        public bool isDying;
        [HideInInspector]
        public bool isDead;

        [HideInInspector]
        public List<Effect> effects;

        #region Actions
        public delegate void EffectHandler(Effect effect);
        public delegate void UpdateHandler(FunctionalTable data);

        public event EffectHandler OnAddEffect;
        public event EffectHandler OnRemoveEffect;

        public event UpdateHandler OnUpdateEvent;
        public event UpdateHandler OnBeforeAttackEvent;
        public event UpdateHandler OnAfterAttackEvent;
        public event UpdateHandler OnBeforeBeingAttackedEvent;
        public event UpdateHandler OnAfterBeingAttackedEvent;

        public event UpdateHandler OnDyingEvent;
        public event Action OnDeadEvent;
        public event Action OnRespawnEvent;
        #endregion

        /// <summary>
        /// Returns null when no object has that name, the object lacks this component, or the
        /// character is dead.
        /// </summary>
        public static CharacterData Find(string repr)
        {
            var c = GameObject.Find(repr)?.GetComponent<CharacterData>();
            if (c && !c.isDead)
                return c;
            return null;
        }

        void Start()
        {
            // Both constructor arguments fill MaxHealth and Health, so a character starts at full
            // health for its level; attack and defence are filled each frame by PrepareFrame.
            data = new FunctionalTable(
                growth.maxHealthGrowth.Evaluate(level),
                growth.maxHealthGrowth.Evaluate(level)
                );
            effects = new List<Effect>();
            // Effect id 1 is given to every character at start; AddEffect does nothing if the
            // manifest has no such id.
            AddEffect(1);
            // Experience is set to the threshold of the inspector level without going through the
            // setter, so level is not recomputed.
            experience = growth.levelExperienceAssumption.Evaluate(level);
        }

        void Update()
        {
            // Must run before effects and events read the table, because frameData is a fresh copy
            // of persistentData each frame.
            data.PrepareFrame(
                growth.maxHealthGrowth.Evaluate(level),
                growth.attackGrowth.Evaluate(level),
                growth.defenceGrowth.Evaluate(level)
                );
            UpdateEffect();

            OnUpdateEvent?.Invoke(data);
            isInUpdateLoop = true;
        }

        /// <summary>
        /// Notify for an attack from weapon entrance.
        /// </summary>
        public void GotWeaponAttack(string attacker)
        {
            if (isDead)
                return;

            // The attacker name is stored before the hooks run, so listeners and the death
            // coroutine can read it through GetAttacker.
            data.SetAttacker(attacker);
            OnBeforeBeingAttackedEvent?.Invoke(data);

            // The manifest's assignments run on this character's table and can read the temp
            // columns the attacker merged into frameData just before.
            AttackManifest.instance.UpdateData(data);

            OnAfterBeingAttackedEvent?.Invoke(data);
        }
        /// <summary>
        /// Attempts to attack the enemy by defauls; 
        /// </summary>
        public async Task WeaponAttack()
        {
            if (isDead)
                return;
            // The rest of the method runs as a continuation after the caller resumes, not inline.
            await Task.Yield();  // visit execution queue.

            OnBeforeAttackEvent?.Invoke(data);
            // Temp values come from the attacker's own stats, are merged into the target's frame
            // table, and then the target applies the manifest assignments, so those expressions
            // can mix values from both sides.
            var dt = AttackManifest.instance.CalcTempData(data);
            CharacterData.Find(data.GetTarget())?.data?.frameData?.MergeRow(dt, 0);
            CharacterData.Find(data.GetTarget())?.GotWeaponAttack(gameObject.name);
            OnAfterAttackEvent?.Invoke(data);
        }
        public async Task Kill()
        {
            if (isDead)
                return;
            await Task.Run(() => { while (!isInUpdateLoop); });  // visit execution queue.
            // Assigns the expression "0" to the Health column through Call, so the next LateUpdate
            // sees health at or below zero.
            data.Call("Health", "0");
        }
        public void ResolveTarget(string target)
        {
            data.SetTarget(target);
        }

        void LateUpdate()
        {
            isInUpdateLoop = false;
            // OnDying lets listeners raise health above zero before death is confirmed.
            if (data.Health <= 0)
                isDying = OnDying();
            if (isDying)
                StartCoroutine(Die());

            // Update data
            data.PostProcessFrame();
        }

        bool OnDying()
        {
            if (isDead)
                return false;
            OnDyingEvent?.Invoke(data);
            return data.Health <= 0;
        }

        private IEnumerator Die()
        {
            if (isDead)
                yield break;
            isDead = true;
            isDying = false;
            Debug.Log(name + " is killed by " + data.GetAttacker());

            // The killer gains ten percent of this character's experience, e.g. 500 gives 50, and
            // its setter recomputes the killer's level.
            if (CharacterData.Find(data.GetAttacker()))
            {
                CharacterData.Find(data.GetAttacker())
                .Experience += Experience * 0.1f;
            }

            OnDeadEvent?.Invoke();

            // Respawn follows ten seconds after death.
            yield return new WaitForSeconds(10);
            Respawn();
        }

        void Revive()
        {

        }

        void Respawn()
        {
            // A new character is built under the current name before this object gets the "[Dead]"
            // suffix.
            CharacterFactory.Build(gameObject.name);

            gameObject.name += "[Dead]";
            OnRespawnEvent?.Invoke();
        }

        public void UpdateEffect()
        {
            // Expired effects are queued and removed after the loops, since changing the list
            // while enumerating it throws. All effects update before any expiry check, so an
            // effect still applies on the frame it expires.
            Queue<Effect> expirations = new Queue<Effect>();
            foreach (var item in effects)
            {
                item.UpdateData(data);
            }
            foreach (var item in effects)
            {
                if (!item.CheckState(data))
                {
                    expirations.Enqueue(item);
                }
            }
            while (expirations.Count > 0)
            {
                var expired = expirations.Dequeue();
                effects.Remove(expired);
                OnRemoveEffect?.Invoke(expired);
            }
        }

        public void AddEffect(uint id)
        {
            var effect = EffectManifest.instance.Get(id);
            if (effect)
            {
                // Each character gets its own clone of the manifest asset, so effect timers are
                // not shared; the clone's OnEnable sets its start time.
                effects.Add(effect = Instantiate(effect));
                OnAddEffect?.Invoke(effect);
            }
        }
    }

}
