/*
 * Animates one heart icon: Start puts its animator in state 2, and DestroyHeart switches it to
 * state 1 and destroys the object once the hide animation has played through.
 */
using System.Collections;
using UnityEngine;

namespace Challenges.Scripts
{
    public class HeartScript : MonoBehaviour
    {
        private int _heartStateParaHash;
        private Animator _heartAnimator;

        void Start()
        {
            _heartStateParaHash = Animator.StringToHash("HeartState");

            _heartAnimator = GetComponent<Animator>();

            _heartAnimator.SetInteger(_heartStateParaHash, 2);
        }

        public void DestroyHeart()
        {
            _heartAnimator.SetInteger(_heartStateParaHash, 1);

            StartCoroutine(WaitForAnimation());
        }

        /// <summary>
        /// First waits for the animator to enter HeartHideAnimation, since the parameter change
        /// takes effect on a later frame, then waits until one full play has finished.
        /// </summary>
        private IEnumerator WaitForAnimation()
        {
            while (!_heartAnimator.GetCurrentAnimatorStateInfo(0).IsName("HeartHideAnimation"))
            {
                yield return null;
            }

            while (_heartAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
            {
                yield return null;
            }

            Destroy(gameObject);
        }
    }
}
