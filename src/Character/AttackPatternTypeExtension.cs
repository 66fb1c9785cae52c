/*
 * Extension methods on AttackPatternType. IsRanged is true only for Longrange, so Midrange counts
 * as not ranged. GetString supplies a display label and returns "Unknown AttackPattern" for any
 * value outside the four cases.
 */
namespace Brisatix.BRAREVIO.Character
{
    public static class AttackPatternTypeExtension
    {
        public static bool IsRanged(this AttackPatternType type)
        {
            if(type == AttackPatternType.Longrange)
            {
                return true;
            }

            return false;
        }
        
        public static string GetString(this AttackPatternType type) => type switch
        {
            AttackPatternType.Melee => "Meele",
            AttackPatternType.MeleeAOE => "AoE",
            AttackPatternType.Midrange => "Distance",
            AttackPatternType.Longrange => "Ranged",
            _ => "Unknown AttackPattern"
        };
    }
}
