/*
 * Runs one battle between the characters on the player and enemy grids. StartBattle disables
 * player input, gathers the characters, applies link effects and enqueues them in a priority
 * queue. It then loops turns until one side has no survivors, nobody can act, or InterruptBattle
 * cancels. Each turn, the dequeued character attacks if a target lies in its pattern and otherwise
 * moves, then raises its turn priority and is requeued. After a normal end, HandleRoundEnd waits,
 * resets every character and raises OnBattleCompleted with the outcome.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brisatix.BRAREVIO.Audio;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Utility;
using UnityEngine;

namespace Brisatix.BRAREVIO.Gameplay
{
    public class BattleController : MonoBehaviour
    {
        public static BattleController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<BattleController>();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
        private static BattleController _instance;

        public event Action OnBattleStarted;
        public event Action<BattleResult> OnBattleCompleted;

        [field: SerializeField]
        [field: Range(0.1f, 10f)]
        public float ActionDelay { get; set; } = 1f;
        /// <summary>
        /// Living characters per side, set in SetupBattle and lowered by the death handler. Both
        /// the battle loop and the final result read them.
        /// </summary>
        public int PlayerCharsCount { get; private set; }
        public int EnemyCharsCount { get; private set; }

        [SerializeField]
        [Range(0.1f, 10)]
        private float _moveTime = 1f;
        [SerializeField]
        [Range(0.1f, 10)]
        private float _battleEndDelay = 1f;
        /// <summary>
        /// Turn order comes from the queue's ordering of characters. Dead characters are dropped
        /// when dequeued instead of being requeued.
        /// </summary>
        PriorityQueue<GameCharacter> _turnOrderQueue = new PriorityQueue<GameCharacter>();
        private List<GameCharacter> _fieldCharacters = new List<GameCharacter>();
        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Turns taken since the last full-round check in Battle.
        /// </summary>
        private int _charsActed;
        /// <summary>
        /// Checked between awaits so the loop and the round end can stop even where no token-aware
        /// wait is running.
        /// </summary>
        private bool _canceled;

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        /// <summary>
        /// Declared async void so callers can start it without awaiting. A cancelled delay ends in
        /// the empty catch, which skips the round end.
        /// </summary>
        public async void StartBattle()
        {
            _canceled = false;
            // A fresh token source is made for each battle, because a source cancelled by
            // InterruptBattle stays cancelled.
            _cts = new CancellationTokenSource();
            MusicAudioController.Instance.TransitionToPreparation();
            TogglePlayerInput(false);

            SetupBattle();
            OnBattleStarted?.Invoke();

            try
            {
                await Battle();
                if (!_canceled)
                {
                    await HandleRoundEnd();
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void InterruptBattle()
        {
            // The flag stops the loop at its next check. Cancel makes a running
            // WaitForSecondsAsync throw OperationCanceledException, which StartBattle catches, so
            // HandleRoundEnd and OnBattleCompleted are skipped.
            _canceled = true;
            _cts.Cancel();
        }

        private void TogglePlayerInput(bool enable)
        {
            SelectionManager.Instance.TogglePlayerInteraction(enable);
        }

        private void SetupBattle()
        {
            _turnOrderQueue.Clear();
            _fieldCharacters.Clear();

            // Player characters are added first, so the enemy count is the remainder. For example,
            // 3 player and 2 enemy characters give 5 entries, PlayerCharsCount 3 and
            // EnemyCharsCount 5 - 3 = 2.
            _fieldCharacters.AddRange(GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Player));
            PlayerCharsCount = _fieldCharacters.Count;
            _fieldCharacters.AddRange(GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Enemy));
            EnemyCharsCount = _fieldCharacters.Count - PlayerCharsCount;

            // Every link effect is applied in its own loop, before any character is prepared and
            // enqueued.
            foreach (GameCharacter character in _fieldCharacters)
            {
                character.ApplyLinkEffect(true);
            }

            foreach (GameCharacter character in _fieldCharacters)
            {
                PrepareCharacterForBattle(character);
            }
        }

        private void PrepareCharacterForBattle(GameCharacter character)
        {
            character.PrepareBattle();
            _turnOrderQueue.Enqueue(character);
            // Subscribed once per battle and removed in ResetCharacters, so repeated battles do
            // not stack handlers.
            character.OnDeath += GameCharacter_OnDeath;
        }

        private void GameCharacter_OnDeath(GameCharacter deadChar)
        {
            if (deadChar.IsPlayerCharacter)
            {
                PlayerCharsCount--;
            }
            else
            {
                EnemyCharsCount--;
            }

            // The dead character is removed from its grid cell but stays in the turn queue until
            // Battle dequeues it and skips it.
            deadChar.CurrentGridPosition.Character = null;
            deadChar.AnimationController.ToggleDeathAnimation(true);
        }

        private async Task Battle()
        {
            MusicAudioController.Instance.TransitionToBattle();
            // The loop ends when either side has no survivors or the battle is cancelled. The case
            // where nobody can act breaks out from inside.
            while (PlayerCharsCount > 0 && EnemyCharsCount > 0 && !_canceled)
            {
                GameCharacter characterOnTurn = _turnOrderQueue.Dequeue();
                // Dead characters are not requeued, so the queue shrinks as characters die.
                if (characterOnTurn.GetCurrentHealth() <= 0)
                {
                    continue;
                }

                bool hasAttacked = await HandleCharacterAttack(characterOnTurn);

                // Moving happens only when no attack was made, so each turn a character either
                // attacks or moves, never both.
                if (!hasAttacked && !_canceled)
                {
                    await HandleCharacterMove(characterOnTurn);
                }

                if (_canceled)
                {
                    return;
                }

                // The turn priority is raised before requeueing, and this decides when the
                // character comes up again.
                characterOnTurn.IncreaseAndGetTurnPriority();
                _turnOrderQueue.Enqueue(characterOnTurn);

                // A full round is over once as many turns have passed as characters remain in the
                // queue, and CanCharAct then decides whether to go on. For example, with 4 queued
                // characters the check runs after every 4th turn.
                _charsActed++;
                if (_charsActed >= _turnOrderQueue.Count)
                {
                    _charsActed = 0;
                    if (!CanCharAct())
                    {
                        break;
                    }
                }
            }
        }

        private async Task<bool> HandleCharacterAttack(GameCharacter characterOnTurn)
        {
            // Candidate cells come from the character's attack pattern around its position and
            // side; CanAttack filters them.
            List<GridElement> attackableCharPositions = GridManager.Instance.GetGridElementsForAttackPattern(characterOnTurn.AttackPatternType, characterOnTurn.CurrentGridPosition, characterOnTurn.IsPlayerCharacter);
            bool hasAttacked = false;

            foreach (GridElement check in attackableCharPositions)
            {
                // Non-AOE patterns hit only the first attackable cell. MeleeAOE keeps going and
                // damages every attackable cell, while the animation and audio still play only
                // once.
                if (characterOnTurn.CanAttack(check))
                {
                    if (!hasAttacked)
                    {
                        characterOnTurn.AnimationController.TriggerAttackAnimation();
                        characterOnTurn.PlayAttackAudio();
                    }

                    check.Character.Damage(characterOnTurn.GetAttack());
                    hasAttacked = true;

                    if (characterOnTurn.AttackPatternType != AttackPatternType.MeleeAOE)
                    {
                        break;
                    }
                }
            }

            // The action delay is awaited only after an actual attack, so a turn with no target
            // goes straight to the move step.
            if (hasAttacked)
            {
                await Awaitable.WaitForSecondsAsync(ActionDelay, _cts.Token);
            }

            return hasAttacked;
        }

        private async Task HandleCharacterMove(GameCharacter characterOnTurn)
        {
            // CanMove supplies the target cell. With no cell, the turn ends without any delay.
            if (!characterOnTurn.CanMove(out GridElement moveTowards))
            {
                return;
            }

            // The move animation runs for _moveTime while the turn waits ActionDelay, so the two
            // durations are set independently.
            characterOnTurn.MoveToGridPositionAnimated(moveTowards, _moveTime);
            await Awaitable.WaitForSecondsAsync(ActionDelay, _cts.Token);
        }

        /// <summary>
        /// Returns true as soon as any living character on either side has an attackable cell or a
        /// possible move. A false result ends a stalemated battle, which HandleRoundEnd reports as
        /// a draw.
        /// </summary>
        private bool CanCharAct()
        {
            foreach (GameCharacter character in _fieldCharacters)
            {
                if (character.GetCurrentHealth() <= 0)
                {
                    continue;
                }

                List<GridElement> attackableCharPositions = GridManager.Instance.GetGridElementsForAttackPattern(character.AttackPatternType, character.CurrentGridPosition, character.IsPlayerCharacter);

                foreach (GridElement check in attackableCharPositions)
                {
                    if (character.CanAttack(check))
                    {
                        return true;
                    }
                }

                if (character.CanMove(out _))
                {
                    return true;
                }
            }

            return false;
        }

        private async Task HandleRoundEnd()
        {
            MusicAudioController.Instance.TransitionToPreparation();
            // Waits _battleEndDelay seconds before the result is raised and before any character
            // is reset.
            await Awaitable.WaitForSecondsAsync(_battleEndDelay, _cts.Token);
            // A cancellation seen after the delay reports BattleResult.None and leaves the
            // characters and player input as they are.
            if (_canceled)
            {
                OnBattleCompleted?.Invoke(BattleResult.None);
                return;
            }

            ResetCharacters();
            TogglePlayerInput(true);

            // The player side is checked first, so if both counts reached zero the result is
            // EnemyWin. If both sides still have survivors, the loop ended because nobody could
            // act, giving Draw.
            if (PlayerCharsCount <= 0)
            {
                OnBattleCompleted?.Invoke(BattleResult.EnemyWin);
            }
            else if (EnemyCharsCount <= 0)
            {
                OnBattleCompleted?.Invoke(BattleResult.PlayerWin);
            }
            else
            {
                OnBattleCompleted?.Invoke(BattleResult.Draw);
            }
        }

        /// <summary>
        /// Undoes the battle for every character gathered in SetupBattle, dead or alive. It clears
        /// the death animation, moves the character without animation to its default position,
        /// drops the death handler, removes the link effect and restores health.
        /// </summary>
        private void ResetCharacters()
        {
            foreach (GameCharacter character in _fieldCharacters)
            {
                character.AnimationController.ToggleDeathAnimation(false);
                character.MoveToGridPosition(character.DefaultPosition, false);
                character.OnDeath -= GameCharacter_OnDeath;
                character.ApplyLinkEffect(false);
                character.ResetHealth();
            }
        }
    }
}
