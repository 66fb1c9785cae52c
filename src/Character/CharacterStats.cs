/*
 * Data asset holding a character's health, attack and turn delay. Each setter clamps its value to
 * at least 1 and writes only when the value changes. CreateProperty exposes the three properties
 * to the Unity Properties system for binding. Inspector edits go straight to the serialized fields
 * and skip the clamp.
 */
using Unity.Properties;
using UnityEngine;

namespace Brisatix.BRAREVIO.Character
{
    /// <summary>
    /// Scriptable object containing stats of a character, used as model for granular stats manipulation.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterStats", menuName = "BRAREVIO/CharacterStats")]
    public class CharacterStats : ScriptableObject
    {
        [SerializeField] private int _health;
        [SerializeField] private int _attack;
        [SerializeField] private int _turnDelay;

        [CreateProperty]
        public int Health
        {
            get => _health;
            set
            {
                // For example, setting 0 or -5 stores 1, while 7 stores 7.
                int candidate = Mathf.Max(1, value);

                if (candidate != _health)
                {
                    _health = candidate;
                }
            }
        }
        
        [CreateProperty]
        public int Attack
        {
            get => _attack;
            set
            {
                int candidate = Mathf.Max(1, value);
                
                if(candidate != _attack)
                    _attack = candidate;
            }
        }

        [CreateProperty]
        public int TurnDelay
        {
            get => _turnDelay;
            set
            {
                int candidate = Mathf.Max(1, value);
                
                if(candidate != _turnDelay)
                    _turnDelay = candidate;
            }
        }
    }
}
