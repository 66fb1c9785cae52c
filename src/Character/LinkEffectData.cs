/*
 * A link effect is three stat modifiers for health, attack and move delay that a player unit
 * applies to the enemy facing it. GenerateLinkEffectData builds one by rolling random points, and
 * Default is a shared all-zero instance used for enemies. GetLinkEffectString turns the modifiers
 * into rich text for the interface, grouping increases and reductions.
 */
using UnityEngine;

namespace Brisatix.BRAREVIO.Character
{
    [CreateAssetMenu(fileName = "LinkEffectData", menuName = "BRAREVIO/LinkEffectData")]
    public class LinkEffectData : ScriptableObject
    {
        private const string AndString = " and ";
        private const string ConcatString = ", ";
        private const string HealthByString = "<b>Health</b> by ";
        private const string AttackByString = "<b>Attack</b> by ";
        private const string SpeedByString = "<b>Move Delay</b> by ";
        private const string HighlightStartString = "<b>";
        private const string HighlightEndString = "</b>";

        /// <summary>
        /// These are the stat amounts one rolled point is worth for each stat.
        /// </summary>
        private const int HealthPerPoint = 10;
        private const int AttackPerPoint = 3;
        private const int SpeedPerPoint = 1;

        /// <summary>
        /// Health is rolled below 0.4, attack from 0.4 to 0.8, and move delay for the remaining
        /// 0.2.
        /// </summary>
        private const float HealthPointProb = 0.4f;
        private const float AttackPointProb = 0.4f;
        // Speed prob = Remainder

        [field: SerializeField] public int HealthModifier { get; private set; }
        [field: SerializeField] public int AttackModifier { get; private set; }
        [field: SerializeField] public int SpeedModifier { get; private set; }

        /// <summary>
        /// This is created once when the type is first used and shared by every enemy, so it must
        /// not be changed.
        /// </summary>
        public static readonly LinkEffectData Default = CreateDefault();

        #region To String
        public override string ToString()
        {
            return GetLinkEffectString();
        }

        /// <summary>
        /// Each nonzero modifier goes in the increase or reduction list, shown as a positive
        /// number. For example, Health 10, Attack -3 and Speed 0 give "Increases: Health by 10", a
        /// newline, then "Reduces: Attack by 3", with bold tags. If all three are zero the result
        /// is "-".
        /// </summary>
        public string GetLinkEffectString()
        {
            string upStr = string.Empty;
            string downStr = string.Empty;

            if (HealthModifier > 0)
            {
                upStr = HealthByString + HighlightStartString + HealthModifier + HighlightEndString;
            }
            else if (HealthModifier < 0)
            {
                downStr = HealthByString + HighlightStartString + (-1 * HealthModifier) + HighlightEndString;
            }

            if (AttackModifier > 0)
            {
                upStr += (upStr.Length > 0 ? ConcatString : string.Empty) + AttackByString + HighlightStartString + AttackModifier + HighlightEndString;
            }
            else if (AttackModifier < 0)
            {
                downStr += (downStr.Length > 0 ? ConcatString : string.Empty) + AttackByString + HighlightStartString + (-1 * AttackModifier) + HighlightEndString;
            }

            // Speed is shown as move delay, so a positive SpeedModifier is listed as an increase
            // in delay.
            if (SpeedModifier > 0)
            {
                upStr += (upStr.Length > 0 ? ConcatString : string.Empty) + SpeedByString + HighlightStartString + SpeedModifier + HighlightEndString;
            }
            else if (SpeedModifier < 0)
            {
                downStr += (downStr.Length > 0 ? ConcatString : string.Empty) + SpeedByString + HighlightStartString + (-1 * SpeedModifier) + HighlightEndString;
            }

            string returnStr = string.Empty;

            if (upStr.Length > 0)
            {
                returnStr = $"Increases: " + upStr;
            }

            if (downStr.Length > 0)
            {
                returnStr = $"{returnStr}{(returnStr.Length > 0 ? "\n" : string.Empty)}Reduces: {downStr}";
            }

            if (returnStr.Length == 0)
            {
                returnStr = "-";
            }

            return returnStr;
        }

        private string GetLinkEffectStringOld()
        {
            string upStr = string.Empty;
            string downStr = string.Empty;

            if (HealthModifier > 0)
            {
                upStr = HealthByString + HighlightStartString + HealthModifier + HighlightEndString;
            }
            else if (HealthModifier < 0)
            {
                downStr = HealthByString + HighlightStartString + (-1 * HealthModifier) + HighlightEndString;
            }

            if (AttackModifier > 0)
            {
                upStr += (upStr.Length > 0 ? AndString : string.Empty) + AttackByString + HighlightStartString + AttackModifier + HighlightEndString;
            }
            else if (AttackModifier < 0)
            {
                downStr += (downStr.Length > 0 ? AndString : string.Empty) + AttackByString + HighlightStartString + (-1 * AttackModifier) + HighlightEndString;
            }

            if (SpeedModifier > 0)
            {
                upStr += (upStr.Length > 0 ? AndString : string.Empty) + SpeedByString + HighlightStartString + SpeedModifier + HighlightEndString;
            }
            else if (SpeedModifier < 0)
            {
                downStr += (downStr.Length > 0 ? AndString : string.Empty) + SpeedByString + HighlightStartString + (-1 * SpeedModifier) + HighlightEndString;
            }

            string returnStr;
            if (downStr.Length > 0)
            {
                returnStr = $"Reduces the linked character's {downStr}";

                if (upStr.Length > 0)
                {
                    returnStr = $"{returnStr}, and increases their {upStr}.";
                }
                else
                {
                    returnStr = $"{returnStr}.";
                }
            }
            else if (upStr.Length > 0)
            {
                returnStr = $"Increases the linked character's {upStr}.";
            }
            else
            {
                returnStr = "-";
            }

            return returnStr;
        }
        #endregion

        private static LinkEffectData CreateDefault()
        {
            LinkEffectData data = CreateInstance<LinkEffectData>();
            data.HealthModifier = 0;
            data.AttackModifier = 0;
            data.SpeedModifier = 0;

            return data;
        }

        public static LinkEffectData GenerateLinkEffectData(int positivEffectPoints, int negitivEffectPoints)
        {
            int healthPoints = 0, attackPoints = 0, speedPoints = 0;

            // The first positivEffectPoints rolls count as bonuses and the rest as penalties. For
            // example, 2 positive and 1 negative with rolls 0.1, 0.9 and 0.5 give health +10,
            // speed -1 and attack -3.
            for (int i = 0; i < positivEffectPoints + negitivEffectPoints; i++)
            {
                float roll = Random.value;
                if (roll < HealthPointProb)
                {
                    healthPoints += HealthPerPoint * (i < positivEffectPoints ? 1 : -1);
                }
                else if (roll < (AttackPointProb + HealthPointProb))
                {
                    attackPoints += AttackPerPoint * (i < positivEffectPoints ? 1 : -1);
                }
                else
                {
                    // The sign is reversed here because a bonus lowers move delay and a penalty
                    // raises it.
                    speedPoints += SpeedPerPoint * (i < positivEffectPoints ? -1 : 1);
                }
            }

            var data = CreateInstance<LinkEffectData>();
            data.AttackModifier = attackPoints;
            data.HealthModifier = healthPoints;
            data.SpeedModifier = speedPoints;
            return data;
        }
    }
}
