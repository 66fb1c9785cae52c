/*
 * Holds one battle unit's state and behaviour: its stats, health, turn order, grid cell and link
 * effect. Initialize must run first to set the definition, a private copy of the starting stats
 * and the link bonus; PrepareBattle then resets health and turn priority and records the home
 * cell. The turn loop sorts units by CompareTo and calls IncreaseAndGetTurnPriority, CanMove,
 * CanAttack and Damage. Player units push their link modifiers onto the enemy standing at the same
 * coordinates with ApplyLinkEffect(true) and take them back with ApplyLinkEffect(false). OnDeath
 * fires when Damage leaves health at zero or below.
 */
using System;
using Brisatix.BRAREVIO.Gameplay;
using Brisatix.BRAREVIO.UI;
using Unity.Properties;
using UnityEngine;

namespace Brisatix.BRAREVIO.Character
{
    [RequireComponent(typeof(CharacterAnimationController))]
    [RequireComponent(typeof(AudioSource))]
    public class GameCharacter : MonoBehaviour, IComparable<GameCharacter>
    {
        #region Data
        [CreateProperty] private CharacterDefinition _characterDefinition;
        /// <summary>
        /// Link effects and upgrades change this copy, so the values shown are the live stats, not
        /// the ones in the definition asset.
        /// </summary>
        [CreateProperty] private CharacterStats _currentStats;
        [CreateProperty] private LinkEffectData _linkEffectData;

        public CharacterDefinition CharacterDefinition => _characterDefinition;
        public LinkEffectData LinkEffect => _linkEffectData;

        public CharacterAnimationController AnimationController => _animationController;
        private CharacterAnimationController _animationController;

        private AudioSource _audioSource;

        private CharacterHealthBarController _healthBarController;

        /// <summary>
        /// Starts at zero and becomes valid only after ResetHealth, which PrepareBattle calls.
        /// </summary>
        private int _currentHealth = 0;
        /// <summary>
        /// This number grows as the unit takes turns; a lower value sorts earlier in CompareTo.
        /// </summary>
        private int _currentTurnPriority = 0;

        private int _level = 1;

        /// <summary>
        /// This is the enemy that last received this unit's modifiers. ApplyLinkEffect(false)
        /// reverses them on this stored unit even if the enemy at those coordinates has since
        /// changed.
        /// </summary>
        private GameCharacter _currentLinkEffectTarget;

        public bool IsPlayerCharacter { get; private set; }
        #endregion

        private void Awake()
        {
            _animationController = GetComponent<CharacterAnimationController>();
            _audioSource = GetComponent<AudioSource>();
            _audioSource.loop = false;
            _healthBarController = GetComponentInChildren<CharacterHealthBarController>();
        }
        
        #region Initialization
        public void Initialize(CharacterDefinition characterDefinition, bool isPlayerCharacter, int positiveLinkEffectPoints = 0, int negativeLinkEffecPoints = 0)
        {
            _characterDefinition = characterDefinition;
            // Instantiate clones the starting stats, so later changes never reach the shared asset
            // used by other units with the same definition.
            _currentStats = Instantiate(_characterDefinition.StartingStats);
            IsPlayerCharacter = isPlayerCharacter;

            _level = 1;

            if (isPlayerCharacter)
            {
                _linkEffectData = LinkEffectData.GenerateLinkEffectData(positiveLinkEffectPoints, negativeLinkEffecPoints);
            }
            else
            {
                // Enemies share the one all-zero Default object and never roll a link effect.
                _linkEffectData = LinkEffectData.Default;
            }
        }
        #endregion

        #region Movement
        public GridElement CurrentGridPosition { get; private set; }

        public GridElement DefaultPosition { get; private set; }

        /// <summary>
        /// This fails if the grid has no next row in this unit's direction or if that cell is
        /// taken. In both cases movePosition comes back null.
        /// </summary>
        public bool CanMove(out GridElement movePosition)
        {
            GamePosition? backwardsGridPosition = GridManager.Instance.GetNextRowGamePosition(CurrentGridPosition.GamePosition, IsPlayerCharacter);

            if (backwardsGridPosition == null)
            {
                movePosition = null;
                return false;
            }

            movePosition = GridManager.Instance.GetGridElementFromGamePosition(backwardsGridPosition.Value);

            if (movePosition.Character != null)
            {
                movePosition = null;
                return false;
            }

            return true;
        }

        public void MoveToGridPosition(GridElement position, bool updateGridMapping = false)
        {
            // The old cell is cleared only if it still points at this unit, so another unit that
            // already moved into it keeps its place.
            if (CurrentGridPosition != null && CurrentGridPosition.Character == this)
            {
                CurrentGridPosition.Character = null;
            }

            CurrentGridPosition = position;
            transform.position = position.transform.position;
            position.Character = this;

            if (updateGridMapping)
            {
                // This is optional because the grid manager's own mapping may be updated
                // elsewhere. Pass true when the owning side changes.
                GridManager.Instance.UpdateCharacterGridMapping(this, position.GamePosition.GridOwner);
            }
        }

        public void MoveToGridPositionAnimated(GridElement targetPosition, float moveTime)
        {
            StartCoroutine(AnimateMove(targetPosition, moveTime));
        }

        private System.Collections.IEnumerator AnimateMove(GridElement targetPosition, float time)
        {
            Vector3 startPosition = transform.position;
            // The grid data moves to the target right away, so other logic sees the new cell at
            // once. The transform is then put back to the start so it can be slid across frames.
            MoveToGridPosition(targetPosition);
            transform.position = startPosition;
            _animationController.ToggleMoveAnimation(true);
            yield return null; // Wait 1 frame to give reply character a chance to enter the attack animation first

            float timeElapsed = 0;
            while (timeElapsed < time)
            {
                // Progress is elapsed time over total time. With a 0.5 s move and 0.1 s elapsed,
                // the unit is 20% of the way.
                transform.position = Vector3.Lerp(startPosition, targetPosition.transform.position, timeElapsed / time);
                timeElapsed += Time.deltaTime;

                yield return null;
            }

            _animationController.ToggleMoveAnimation(false);
            // The loop stops before progress reaches 1, so this snap places the unit exactly on
            // the cell. With a time of zero or less the loop is skipped and the unit jumps at
            // once.
            transform.position = targetPosition.transform.position;
        }
        #endregion

        #region Attack
        public bool CanAttack(GridElement position)
        {
            // A target must hold a unit from the other side. Empty cells and allies return false.
            return position.Character != null && position.Character.IsPlayerCharacter != IsPlayerCharacter;
        }

        public void PlayAttackAudio()
        {
            _audioSource.resource = _characterDefinition.AttackAudios;
            _audioSource.Play();
        }
        #endregion

        #region Battle
        public void PrepareBattle()
        {
            ResetHealth();
            ResetTurnPriority();

            DefaultPosition = CurrentGridPosition;
        }
        
        public string GetCharacterName()
        {
            return _characterDefinition.CharacterName;
        }

        public int GetAttack()
        {
            return _currentStats.Attack;
        }

        public int GetInitiative()
        {
            return _currentStats.TurnDelay;
        }
        
        public AttackPatternType AttackPatternType => _characterDefinition.AttackPatternType;
        
        #region Health

        public void ResetHealth()
        {
            // The Max with 1 keeps a unit alive at the start even if a negative Health link
            // modifier has pushed max health to zero or below.
            _currentHealth = Mathf.Max(1, _currentStats.Health);
            _healthBarController.UpdateHealthBar(100);
        }
        
        public int GetMaxHealth()
        {
            return _currentStats.Health;
        }

        public int GetCurrentHealth()
        {
            return _currentHealth;
        }
        
        public void Damage(int amount)
        {
            _currentHealth -= amount;
            // The bar takes a percentage, so 30 of 120 health gives 25. Health is not clamped, so
            // the value can go below zero.
            _healthBarController.UpdateHealthBar(((float)_currentHealth / (float)GetMaxHealth()) * 100);

            // Every call that leaves health at or below zero plays the death sound and raises
            // OnDeath.
            if (_currentHealth <= 0)
            {
                _audioSource.resource = _characterDefinition.DeathAudios;
                _audioSource.Play();

                OnDeath?.Invoke(this);
            }
        }
        #endregion

        #region Turn Priority

        public void ResetTurnPriority()
        {
            // The Max with 1 guards against a delay of zero or less from a link or upgrade
            // modifier, which would stop priority from advancing.
            _currentTurnPriority = Mathf.Max(1, _currentStats.TurnDelay);
        }

        public int GetTurnPriority()
        {
            return _currentTurnPriority;
        }
        
        /// <summary>
        /// Priority grows by the turn delay each time. A delay of 3 gives 3, 6, 9, so units with a
        /// smaller delay come up more often.
        /// </summary>
        public int IncreaseAndGetTurnPriority()
        {
            _currentTurnPriority += Mathf.Max(1, _currentStats.TurnDelay);
            return _currentTurnPriority;
        }

        public void ApplyLinkEffect(bool apply)
        {
            // Only player units carry link effects.
            if (!IsPlayerCharacter) return;

            if (apply)
            {
                GridElement enemyPosition = GridManager.Instance.GetGridElementFromGamePosition(new GamePosition()
                {
                    Coordinates = CurrentGridPosition.GamePosition.Coordinates,
                    GridOwner = GridOwnerType.Enemy
                });

                _currentLinkEffectTarget = enemyPosition.Character;
                // With no enemy opposite, the target is stored as null, so the matching removal
                // call does nothing.
                if (_currentLinkEffectTarget == null) return;

                // These changes touch only the target's private stats copy. A Health change shows
                // up in current health only after the next ResetHealth.
                _currentLinkEffectTarget._currentStats.Health += _linkEffectData.HealthModifier;
                _currentLinkEffectTarget._currentStats.Attack += _linkEffectData.AttackModifier;
                _currentLinkEffectTarget._currentStats.TurnDelay += _linkEffectData.SpeedModifier;
            }
            else
            {
                if (_currentLinkEffectTarget == null) return;

                _currentLinkEffectTarget._currentStats.Health -= _linkEffectData.HealthModifier;
                _currentLinkEffectTarget._currentStats.Attack -= _linkEffectData.AttackModifier;
                _currentLinkEffectTarget._currentStats.TurnDelay -= _linkEffectData.SpeedModifier;
            }
        }

        public void Upgrade(int levels)
        {
            int levelsToApply;
            if (levels < 0)
            {
                // Downgrades are clamped so the level cannot go below 1. At level 2, Upgrade(-3)
                // applies only -1 level of stat change.
                levelsToApply = -1 * Mathf.Max(0, Mathf.Min(Mathf.Abs(levels), _level - 1));
            }
            else
            {
                levelsToApply = Mathf.Max(0, Mathf.Min(levels + (_level - 1), levels));
            }

            // The definition gives the total stat change for a number of levels, which may be
            // negative.
            _currentStats.Health += _characterDefinition.HealthUpgradeForLevels(levelsToApply);
            _currentStats.Attack += _characterDefinition.AttackUpgradeForLevels(levelsToApply);
            _currentStats.TurnDelay += _characterDefinition.TurnDelayUpgradeForLevels(levelsToApply);

            _level += levelsToApply;
        }
        #endregion
        #endregion

        #region Sorting

        public int CompareTo(GameCharacter other)
        {
            // Sorting is ascending, so the unit with the lowest accumulated priority acts first.
            return GetTurnPriority().CompareTo(other.GetTurnPriority());
        }
        #endregion

        public override string ToString()
        {
            return $"{GetCharacterName()} (H={GetCurrentHealth()}/{GetMaxHealth()}, Atk={GetAttack()}, Prio={GetTurnPriority()}({_currentStats.TurnDelay}); player={IsPlayerCharacter}, level={_level})";
        }

        #region Events

        public event Action<GameCharacter> OnDeath;
        #endregion
    }
}
