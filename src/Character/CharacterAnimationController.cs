/*
 * Drives a character's Animator through three parameters hashed once: an attack trigger, a move
 * flag and a dead flag. It also plays an optional attack particle effect. Death enables root
 * motion so the death clip can move the character; reviving turns root motion off and restores the
 * rotation stored by CacheDefaultRotation, which must have been called beforehand.
 */
using UnityEngine;

namespace Brisatix.BRAREVIO.Character
{
    /// <summary>
    /// Controls the execution of the character animations.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class CharacterAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so that each call avoids a string lookup.
        /// </summary>
        private static readonly int AttackHash = Animator.StringToHash("attack");
        private static readonly int MoveHash = Animator.StringToHash("move");
        private static readonly int DeadHash = Animator.StringToHash("dead");
        
        private Animator _animator;

        private Quaternion _defaultRotation;
        
        [SerializeField] private ParticleSystem _attackVFX;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void TriggerAttackAnimation() => _animator.SetTrigger(AttackHash);

        public void ToggleMoveAnimation(bool activate) => _animator.SetBool(MoveHash, activate);

        public void ToggleDeathAnimation(bool dead)
        {
            _animator.SetBool(DeadHash, dead);
            // Root motion is on only while dead; a revive turns it off before the rotation is
            // restored.
            _animator.applyRootMotion = dead;
            
            if(!dead)
                transform.rotation = _defaultRotation;
        }
        
        public void TriggerAttackVFX()
        {
            if(_attackVFX == null)
                return;

            // A running effect is not restarted, so rapid attacks do not cut it off.
            if(_attackVFX.isPlaying)
                return;
            
            _attackVFX.Play();
        }

        public void CacheDefaultRotation()
        {
            _defaultRotation = transform.rotation;
        }
    }
}
