/*
 * Exercises character growth, timed effects, the inventory and its hand slot, item serialization,
 * talismans during an attack, store sales and the priority queue, each in a fresh world built by
 * the Scene base class. The helpers here register talismans and talisman items in their manifests,
 * and arm a character by giving it a weapon and putting that weapon in hand. Each test then
 * advances the frame loop and asserts on the character data. The expected numbers come from the
 * Growth curves World sets up, with Attack 10 and MaxHealth 100 at level 1, plus weapon, effect
 * and talisman bonuses.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Regret.Core.Controller;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Core.Store;
using Regret.Internal.Item;
using Regret.Utility;
using UnityEngine;
using Xunit;
using CoreTalisman = Regret.Core.EffectManagement.Talisman;
using TalismanItem = Regret.Internal.Item.Talisman;

namespace Regret.Tests
{
    public class ItemTests : Scene
    {
        /// <summary>Runs an action in the Update phase of the next frame, as a game script would.</summary>
        class InFrame : MonoBehaviour
        {
            public System.Action action;
            /// <summary>
            /// Clears the action after running it, so it fires in one Update only, although the
            /// component stays on the object and keeps getting frames.
            /// </summary>
            void Update() { action?.Invoke(); action = null; }
        }

        /// <summary>
        /// Creates a talisman asset with one assignment in its first slot and registers it in the
        /// talisman manifest, so it can be found by id even when no slot holds it, as talisman 69
        /// below relies on.
        /// </summary>
        CoreTalisman Talisman(uint id, CoreTalisman.Usage usage, CoreTalisman.CallTime callTime, CoreTalisman.EffectiveTarget target, string attribute, string expression)
        {
            var t = Asset<CoreTalisman>("Talisman " + id);
            (t.id, t.usage, t.callTime, t.effectiveTarget) = (id, usage, callTime, target);
            t.assignments[0] = new CoreTalisman.Assignment { targetAttribute = attribute, expression = expression };
            TalismanManifest.instance.talismans.Add(t);
            return t;
        }

        /// <summary>
        /// Wraps a talisman in a prefab-flagged item and registers that item in the item manifest;
        /// item ids and talisman ids are separate, e.g. item 20 carries talisman 7.
        /// </summary>
        TalismanItem TalismanItem(uint id, CoreTalisman talisman)
        {
            var item = Make("Talisman item " + id, null, true).AddComponent<TalismanItem>();
            (item.id, item.talisman) = (id, talisman);
            ItemManifest.instance.items.Add(item);
            return item;
        }

        /// <summary>
        /// Spawns the character and runs one frame before touching its inventory, then gets one
        /// copy of the weapon by id and puts slot 0 in hand; the weapon must already be registered,
        /// as WeaponPrefab does.
        /// </summary>
        BasicController Armed(string name, Vector3 position, Weapon weapon)
        {
            var c = Character<BasicController>(name, position);
            Frames(1);
            c.inventory.GetItem(weapon.id);
            c.inventory.PutInHand(0);
            return c;
        }

        [Fact]
        public void LevelsFollowGrowthAndExperience()
        {
            World();
            var c = Character<BasicController>("Hero", Vector3.zero);
            c.GetComponent<CharacterData>().level = 3;
            Frames(2);
            // The asserted values follow 100 MaxHealth, 10 Attack and 100 experience per level
            // above 1, so level 3 gives 300, 30 and 200.
            Assert.Equal(300f, c.characterData.data.MaxHealth);
            Assert.Equal(30f, c.characterData.data.Attack);
            Assert.Equal(200f, c.characterData.Experience);
            // 450 lies between the 400 that level 5 needs and the 500 for level 6, so after a
            // frame the level is 5 and MaxHealth is 500.
            c.characterData.Experience = 450;
            Frames(1);
            Assert.Equal(5, c.characterData.level);
            Assert.Equal(500f, c.characterData.data.MaxHealth);
        }

        [Fact]
        public void EffectsApplyByRateAndExpireWithTheirParticle()
        {
            World();
            // Effect 2 lasts 0.5 s and, under Rate, applies Bioinvade every 0.1 s, with hurt
            // precomputed as MaxHealth / 10, that is 10 per tick at MaxHealth 100.
            var effect = Effect(2, "0.5", ("Bioinvade", "hurt"));
            effect.updateType = Regret.Core.EffectManagement.Effect.UpdateType.Rate;
            effect.interval = "0.1";
            effect.precomputedExpressions[0] = new Regret.Core.EffectManagement.Effect.ComputeExpression { name = "hurt", expression = "MaxHealth / 10" };
            effect.particle = Make("Sparks", null, true);
            EffectManifest.instance.effects.Add(effect);
            // Effect 3 outlasts the test and adds 5 Attack: 10 + 5 = 15.
            EffectManifest.instance.effects.Add(Effect(3, "1000", ("EnhanceAttack", "5")));
            var c = Character<BasicController>("Hero", Vector3.zero);
            Frames(1);
            // One effect is already present before any AddEffect call, and it counts toward the
            // total of 2 asserted later.
            Assert.Single(c.characterData.effects);
            c.characterData.AddEffect(3);
            c.characterData.AddEffect(2);
            // Id 99 is in no manifest; the later count of 2 shows that it adds nothing.
            c.characterData.AddEffect(99);
            Frames(3);
            // At 0.02 s a frame, three frames do not yet reach the 0.1 s interval, so no tick has
            // landed.
            Assert.Equal(100f, c.characterData.data.Health);
            Assert.Equal(15f, c.characterData.data.Attack);
            Frames(4);
            // Seven frames in, one interval has passed and one tick took 10.
            Assert.Equal(90f, c.characterData.data.Health);
            Assert.NotNull(c.transform.Find("Sparks(Clone)"));
            // A further second outlasts the 0.5 s duration; four to five ticks of 10 fit in it,
            // hence the 50 to 60 range rather than an exact value.
            Loop.Run(1f);
            float health = c.characterData.data.Health;
            Assert.InRange(health, 50f, 60f);
            Assert.Equal(2, c.characterData.effects.Count);
            // The particle instantiated under the character goes away when effect 2 expires.
            Assert.Null(c.transform.Find("Sparks(Clone)"));
            // Ten more frames leave health unchanged, showing that the expired effect stopped
            // ticking.
            Frames(10);
            Assert.Equal(health, c.characterData.data.Health);
        }

        [Fact]
        public void InventoryGetsDropsTakesAndSwapsThroughTheHandSlot()
        {
            World();
            var sword = WeaponPrefab(10, 5, null);
            sword.positionOffset = new Vector3(0, 0.1f, 0);
            WeaponPrefab(11, 7, null);
            var c = Character<BasicController>("Hero", Vector3.zero);
            Frames(1);
            var inv = c.inventory;
            // A count makes that many separate instances, checked below to be distinct objects;
            // new items sit under the hand slot on layer 8 and are not pickable.
            inv.GetItem(10, 2);
            inv.GetItem(11);
            Assert.Equal(3, inv.items.Count);
            Assert.All(inv.items, i => Assert.Equal(8, i.gameObject.layer));
            Assert.All(inv.items, i => Assert.Same(c.handSlot, i.transform.parent));
            Assert.All(inv.items, i => Assert.False(i.pickable));
            Assert.NotSame(inv.items[0], inv.items[1]);

            var first = inv.items[0];
            // Going into the hand moves an item to layer 0, makes its body kinematic and its
            // collider a trigger, and sets the prefab's positionOffset as its local position.
            inv.PutInHand(0);
            Assert.Same(first, inv.HandItem);
            Assert.Equal(0, first.gameObject.layer);
            Assert.True(first.GetComponent<Rigidbody>().isKinematic);
            Assert.True(first.GetComponent<Collider>().isTrigger);
            Assert.Equal(new Vector3(0, 0.1f, 0), first.transform.localPosition);
            // Swapping puts the previous hand item back at the end of the list on layer 8;
            // enumeration and the indexer then give stored items first and the hand item last, so
            // inv[2] is the id 11 in hand.
            inv.PutInHand(1);
            Assert.Equal(11u, inv.HandItem.id);
            Assert.Same(first, inv.items.Last());
            Assert.Equal(8, first.gameObject.layer);
            Assert.Equal(new uint[] { 10, 10, 11 }, inv.Select(i => i.id).ToArray());
            Assert.Same(inv.HandItem, inv[2]);

            var dropped = inv.items[0];
            // Dropping by index takes effect on the next frame: the count is still 2 right after
            // the call and 1 a frame later, when the item is unparented, turns back into a
            // physical body and is pickable again.
            inv.DropItem(0);
            Assert.Equal(2, inv.items.Count);
            Frames(1);
            Assert.Single(inv.items);
            Assert.Null(dropped.transform.parent);
            Assert.False(dropped.GetComponent<Rigidbody>().isKinematic);
            Assert.False(dropped.GetComponent<Collider>().isTrigger);
            Assert.True(dropped.pickable);

            // TakeItem returns how many it removed, capped by what is held: 3 of id 10 asked with
            // one left gives 1, and the hand item counts too, as taking id 11 next shows.
            Assert.Equal(1, inv.TakeItem(10, 3));
            Assert.Empty(inv.items);
            Assert.Equal(1, inv.TakeItem(11, 2));
            Assert.Null(inv.HandItem);
            inv.GetItem(10);
            inv.PutInHand(0);
            var held = inv.HandItem;
            // Dropping the hand item by reference empties the hand and releases the item at once,
            // with no frame in between.
            inv.DropItem(held);
            Assert.Null(inv.HandItem);
            Assert.Null(held.transform.parent);
            Assert.True(held.pickable);
        }

        [Fact]
        public void ItemsSaveAndLoadWithTalismansAndEmptySlots()
        {
            World();
            var weapon = WeaponPrefab(10, 5, null, 2);
            var rune = TalismanItem(20, Talisman(7, CoreTalisman.Usage.Passive, default, default, "EnhanceAttack", "1"));
            weapon.slots[0] = new Weapon.Slot { talisman = rune, interactAngle = 3 };
            weapon.slots[1].interactAngle = 1;

            // The weapon makes a round trip through a JSON string; loading yields a new Weapon
            // whose slot talisman is the same registered TalismanItem, while an empty slot stays
            // null but keeps its interactAngle.
            var json = JObject.Parse(weapon.OnSerialize().ToString());
            var loaded = (Weapon)weapon.OnDeserialize(json);
            Assert.NotSame(weapon, loaded);
            Assert.Equal(10u, loaded.id);
            Assert.Same(rune, loaded.slots[0].talisman);
            Assert.Equal(3u, loaded.slots[0].interactAngle);
            Assert.Null(loaded.slots[1].talisman);
            Assert.Equal(1u, loaded.slots[1].interactAngle);

            // A talisman item gets back its own id 20 and restores its talisman by the separate id
            // 7.
            var rune2 = (TalismanItem)rune.OnDeserialize(JObject.Parse(rune.OnSerialize().ToString()));
            Assert.Equal(20u, rune2.id);
            Assert.Equal(7u, rune2.talisman.id);
        }

        [Fact]
        public void WeaponAndTalismansFeedTheAttackAndTheAttacker()
        {
            World();
            var sword = WeaponPrefab(10, 5, null, 1);
            // Slot talisman 5 at angle 0 hashes to 5 * 107 % 233 = 69, the interfered talisman.
            sword.slots[0].talisman = TalismanItem(20, Talisman(5, CoreTalisman.Usage.Passive, CoreTalisman.CallTime.BeforeAttack, CoreTalisman.EffectiveTarget.Self, "EnhanceAttack", "3"));
            // Talisman 69 is in no slot and is only registered, yet its 100 still reaches the
            // attack through slot talisman 5.
            Talisman(69, CoreTalisman.Usage.Passive, CoreTalisman.CallTime.BeforeAttack, CoreTalisman.EffectiveTarget.Self, "EnhanceAttack", "100");
            var shield = WeaponPrefab(11, 0, null, 1);
            // The shield talisman fires when the orc is attacked and hits its enemies, here the
            // attacking hero, with Bioinvade 4, taking the hero from 100 to 96.
            shield.slots[0].talisman = TalismanItem(21, Talisman(6, CoreTalisman.Usage.Passive, CoreTalisman.CallTime.BeforeBeingAttacked, CoreTalisman.EffectiveTarget.Enemies, "Bioinvade", "4"));
            var hero = Armed("Hero", Vector3.zero, sword);
            Armed("Orc", new Vector3(5, 0, 0), shield);
            float attack = 0;
            // The event passes the attack data, and its Attack is kept for the final check.
            hero.characterData.OnAfterAttackEvent += t => attack = t.Attack;
            hero.characterData.ResolveTarget("Orc");
            // The attack is started once from inside an Update through InFrame, as a game script
            // would start it.
            hero.gameObject.AddComponent<InFrame>().action = () => hero.characterData.WeaponAttack();
            Frames(9);
            Assert.Equal(10f + 5f + 3f + 100f, attack);
            Assert.Equal(96f, hero.characterData.data.Health);
        }

        [Fact]
        public void TalismanRulesForConditionsUsageAndTargets()
        {
            World();
            var sword = WeaponPrefab(10, 0, null, 3);
            var t = CoreTalisman.CallTime.Normal;
            // Slot 0 adds 1 Attack only while Health is below 50; slot 1 is NotTalisman and never
            // applies, so Attack stays 10; slot 2 is Initiative and does 1 Bioinvade to enemies.
            sword.slots[0].talisman = TalismanItem(20, Talisman(1, CoreTalisman.Usage.Conditional, t, CoreTalisman.EffectiveTarget.Self, "EnhanceAttack", "1"));
            sword.slots[0].talisman.talisman.conditionExpression = "Health < 50";
            sword.slots[1].talisman = TalismanItem(21, Talisman(2, CoreTalisman.Usage.NotTalisman, t, CoreTalisman.EffectiveTarget.Self, "EnhanceAttack", "10"));
            sword.slots[2].talisman = TalismanItem(22, Talisman(3, CoreTalisman.Usage.Initiative, CoreTalisman.CallTime.AfterAttack, CoreTalisman.EffectiveTarget.Enemies, "Bioinvade", "1"));
            var orc = Armed("Orc", new Vector3(5, 0, 0), WeaponPrefab(11, 0, null));
            var hero = Armed("Hero", Vector3.zero, sword);
            Frames(1);
            Assert.Equal(10f, hero.characterData.data.Attack);
            Assert.Equal(100f, orc.characterData.data.Health);
            // Initiative ignores its call time: with a target it hits every frame.
            hero.characterData.ResolveTarget("Orc");
            // Five frames at one hit each take the orc from 100 to 95.
            Frames(5);
            Assert.Equal(95f, orc.characterData.data.Health);
            // Writing Health straight into the persistent row makes the condition Health < 50 true
            // without any damage; one frame later Attack is 10 + 1 = 11.
            hero.characterData.data.persistentData.Rows[0]["Health"] = 40f;
            Frames(1);
            Assert.Equal(11f, hero.characterData.data.Attack);
        }

        [Fact]
        public void StoreSellsWithinCountAndMoneyAndClearsSoldOutSales()
        {
            World();
            WeaponPrefab(10, 5, null);
            var store = Asset<StoreAsset>("Store");
            // The good holds 2 copies of item 10 at 4000 each.
            store.goods.Add(new StoreAsset.Good { item = ItemManifest.instance.Get(10), count = 2, price = 4000 });
            // Clone copies each good and not only the list, and GetSales draws sale entries that
            // are separate objects again, so selling lowers the sale count while the good keeps
            // its count of 2.
            var copy = (StoreAsset)store.Clone();
            Assert.NotSame(store.goods[0], copy.goods[0]);
            copy.GetSales(1);
            Assert.NotSame(copy.goods[0], copy.sales[0]);
            var buyer = Character<BasicController>("Hero", Vector3.zero);
            Frames(1);
            copy.Sell(0, buyer);
            copy.Sell(0, buyer);
            // Two sales at 4000 leave 2000, so the buyer starts with 10000 Money.
            Assert.Equal(2000L, buyer.characterData.data.Money);
            Assert.Equal(0, copy.sales[0].count);
            Assert.Equal(2, copy.goods[0].count);
            Assert.Equal(2, buyer.inventory.items.Count(i => i.id == 10));
            // CheckState drops the sold-out sale.
            copy.CheckState();
            Assert.Empty(copy.sales);

            copy.GetSales(1);
            buyer.characterData.data.Money = 3999;
            // 3999 is one short of the price, so the sale is refused and neither stock nor money
            // changes.
            copy.Sell(0, buyer);
            Assert.Equal(2, copy.sales[0].count);
            Assert.Equal(3999L, buyer.characterData.data.Money);
        }

        [Fact]
        public void PriorityQueueKeepsKeysBesideValues()
        {
            // The collection initializer adds "a" with the default priority; duplicates are
            // allowed, so adding "a" again gives three entries.
            var queue = new PriorityQueue<string, int> { "a" };
            queue.Add("b", 5);
            queue.Add("a", 2);
            Assert.Equal(3, queue.Count);
            // Remove takes out one matching entry and returns false when nothing matches; one "a"
            // remains.
            Assert.True(queue.Remove("a"));
            Assert.False(queue.Remove("z"));
            Assert.Contains("a", queue);
            var copy = new string[3];
            // CopyTo writes from the given index and leaves slot 0 null, in the same order ToArray
            // gives.
            queue.CopyTo(copy, 1);
            Assert.Equal(new[] { null, "b", "a" }, copy);
            Assert.Equal(new[] { "b", "a" }, queue.ToArray());
            queue.Clear();
            Assert.Empty(queue);
        }
    }
}
