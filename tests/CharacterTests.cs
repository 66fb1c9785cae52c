/*
 * Tests of the character data: link effect summaries and generation, attack pattern labels and
 * range, and the stats' clamp.
 */
using System.Linq;
using Brisatix.BRAREVIO.Character;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CharacterTests
    {
        /// <summary>
        /// Builds link effect data whose three modifiers are written by name through Set.
        /// </summary>
        private static LinkEffectData Link(int health, int attack, int speed) =>
            ScriptableObject.CreateInstance<LinkEffectData>().Set("HealthModifier", health).Set("AttackModifier", attack).Set("SpeedModifier", speed);

        [Fact]
        public void LinkEffectSummaryGroupsIncreasesAndReductions()
        {
            // With every modifier at zero, the summary is a single dash.
            Assert.Equal("-", Link(0, 0, 0).GetLinkEffectString());
            // Positive modifiers are listed after "Increases" and negative ones after "Reduces",
            // each as its absolute value. Stats of the same sign are joined by commas, and
            // SpeedModifier is labelled Move Delay.
            Assert.Equal("Increases: <b>Health</b> by <b>10</b>\nReduces: <b>Attack</b> by <b>3</b>", Link(10, -3, 0).ToString());
            Assert.Equal("Increases: <b>Attack</b> by <b>6</b>, <b>Move Delay</b> by <b>2</b>", Link(0, 6, 2).ToString());
            Assert.Equal("Reduces: <b>Health</b> by <b>20</b>, <b>Attack</b> by <b>3</b>, <b>Move Delay</b> by <b>1</b>", Link(-20, -3, -1).ToString());
        }

        [Fact]
        public void GeneratedLinkEffectSpendsEveryPointOnOneStat()
        {
            // Generation is random, so the rules are checked over many draws.
            for (int i = 0; i < 50; i++)
            {
                LinkEffectData link = LinkEffectData.GenerateLinkEffectData(3, 2);
                // Health moves in steps of 10 and attack in steps of 3, while speed moves in steps
                // of 1.
                Assert.Equal(0, link.HealthModifier % 10);
                Assert.Equal(0, link.AttackModifier % 3);
                // A bonus point raises health or attack or lowers move delay; a penalty does the
                // opposite, so the balance is the positive count less the negative count.
                Assert.Equal(1, link.HealthModifier / 10 + link.AttackModifier / 3 - link.SpeedModifier);
                // The total is at most 3 + 2 = 5 steps rather than exactly 5, because a bonus and
                // a penalty that land on the same stat cancel out.
                Assert.True(System.Math.Abs(link.HealthModifier / 10) + System.Math.Abs(link.AttackModifier / 3) + System.Math.Abs(link.SpeedModifier) <= 5);
            }

            Assert.Equal("-", LinkEffectData.GenerateLinkEffectData(0, 0).ToString());
        }

        [Fact]
        public void AttackPatternsHaveLabelsAndOnlyLongrangeIsRanged()
        {
            // The labels are expected exactly as GetString returns them, including the spelling
            // "Meele". A value outside the enum gives the fallback label.
            Assert.Equal(new[] { "Meele", "AoE", "Distance", "Ranged", "Unknown AttackPattern" },
                new[] { AttackPatternType.Melee, AttackPatternType.MeleeAOE, AttackPatternType.Midrange, AttackPatternType.Longrange, (AttackPatternType)9 }.Select(p => p.GetString()));
            Assert.Equal(new[] { false, false, false, true },
                new[] { AttackPatternType.Melee, AttackPatternType.MeleeAOE, AttackPatternType.Midrange, AttackPatternType.Longrange }.Select(p => p.IsRanged()));
        }

        [Fact]
        public void StatsAreClampedToAtLeastOne()
        {
            // The Health and Attack setters raise values below one to one. A TurnDelay of 7 is
            // kept as set.
            CharacterStats stats = ScriptableObject.CreateInstance<CharacterStats>();
            stats.Health = 0;
            stats.Attack = -5;
            stats.TurnDelay = 7;

            Assert.Equal(1, stats.Health);
            Assert.Equal(1, stats.Attack);
            Assert.Equal(7, stats.TurnDelay);
        }
    }
}
