/*
 * Slides the wheel bonus jackpot win meters on and off screen with DOTween, and writes jackpot
 * values into their text fields. Each meter moves only along local X, between its OnScreenPos and
 * OffScreenPos. Start calls Reset, which tweens every meter to its off-screen X.
 */
namespace ELNEVIA {
    using System.Collections.Generic;
    using UnityEngine;
    using DG.Tweening;
    using UnityEngine.SceneManagement;
    using TMPro;

    public class ELNEVIA_WheelBonusJackpotAnimController : MonoBehaviour {
        [SerializeField]
        private float                   m_animSpeed;
        [SerializeField]
        private List<TweenerDataTypeTransform> m_WinMeters = new List<TweenerDataTypeTransform>();
        [SerializeField]
        private List<TextMeshPro> jackpotValueTexts;

        private void Start() {
            Reset();
        }

        public void ShowIntroAnim() {
            m_WinMeters.ForEach(x => x.Obj.DOLocalMoveX(x.OnScreenPos.x, m_animSpeed));
        }

        public void ShowOutroAnim() {
            m_WinMeters.ForEach(x => x.Obj.DOLocalMoveX(x.OffScreenPos.x,  m_animSpeed));
            
        }

        public void Reset() {
            m_WinMeters.ForEach(x => x.Obj.DOLocalMoveX(x.OffScreenPos.x, m_animSpeed));
        }

        /// <summary>
        /// values needs at least as many entries as jackpotValueTexts. Text i gets values[i]
        /// formatted as cash, and any extra values are ignored.
        /// </summary>
        public void SetJackpotValues(List<int>values)
        {
            for (int i = 0;i<jackpotValueTexts.Count;i++)
            {
                jackpotValueTexts[i].text = values[i].FormatCash();
            }
        }
    }
}
