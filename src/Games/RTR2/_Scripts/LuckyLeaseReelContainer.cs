/*
 * Coordinates the Lucky Lease reel columns. It resets every reel when the base grid starts
 * spinning. It starts them only when the spin type asset is Reel and no reel is already spinning,
 * and it stops them with STOP and WIN state changes in LuckyLeaseStateManagement. Revealed symbols
 * arrive through LuckyLeaseRevealSymbolData and are stored as symbol indices in four row lists of
 * five. Skip requests from the layout go to each reel's Skip, and at Start the spawn points are
 * handed out by row and column.
 */
using Grid.OldModularGrid;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.RTR2._Scripts
{
    public class LuckyLeaseReelContainer : MonoBehaviour
    {
        public LuckyLeaseReel[] reels;
        public BounceEasing easing;

        /// <summary>
        /// Four rows of five stop values written by SetSymbolIndex, so each list needs at least
        /// five entries.
        /// </summary>
        public List<int> stopPointsRow1;
        public List<int> stopPointsRow2;
        public List<int> stopPointsRow3;
        public List<int> stopPointsRow4;

        /// <summary>
        /// Stored row-major, one per reel per row, so 4 × reels.Length entries are needed.
        /// </summary>
        public List<Transform> spawnPoints;

        [SerializeField] private BaseModularGridReveal baseModularGridReveal;
        [SerializeField] private RTR_LuckyLeaseGrid luckyLeaseGridReveal;
        [SerializeField] private GameSpinType revealSpinType;

        [SerializeField] private RTR_LuckyLeaseLayout layout;
        [SerializeField] protected GenericButton skipBtn;

        /// <summary>
        /// Lets repeated bonus reveals stop the reels only once per spin; StartTheReel clears it.
        /// </summary>
        bool IsBonusRevealed = false;

        private void OnEnable()
        {
            baseModularGridReveal.SpinTheReelStart += ResetTheLuckyLeaseReel;
            luckyLeaseGridReveal.LuckyLeaseRevealSymbolData += SetSymbolIndex;
            layout.OnSkip += SkipTheLuckyLeaseFeature;
        }

        private void OnDisable()
        {
            baseModularGridReveal.SpinTheReelStart -= ResetTheLuckyLeaseReel;

            luckyLeaseGridReveal.LuckyLeaseRevealSymbolData -= SetSymbolIndex;

            layout.OnSkip -= SkipTheLuckyLeaseFeature;
        }

        void Start()
        {
            SetSpawnPoints();
        }
        /// <summary>
        /// Reruns each reel's Start to reshuffle its strip and reset its positions.
        /// </summary>
        private void ResetTheLuckyLeaseReel()
        {
            for (int i = 0; i < reels.Length; ++i) reels[i].Start();
        }

        [ContextMenu("STOP THE REEL")]
        public void StopTheReel()
        {
            if (CheckReelSpinning())
            {
                LuckyLeaseStateManagement.Instance.ChangeState(GameStateMy.STOP);
                LuckyLeaseStateManagement.Instance.ClearStopReel();
                StopReels();
                LuckyLeaseStateManagement.Instance.ChangeState(GameStateMy.WIN);

            }
        }

        [ContextMenu("START THE REEL")]
        public void StartTheReel()
        {
            // Cleared before the spin type check, so even a non-Reel spin re-arms the bonus stop.
            IsBonusRevealed = false;

            if (revealSpinType.RevealSpinType != RevealSpinType.Reel)
                return;

            if (!CheckReelSpinning())
            {
                LuckyLeaseStateManagement.Instance.ChangeState(GameStateMy.START);
                StartReels();
            }
        }

        /// <summary>
        /// True as soon as any single reel reports spinning.
        /// </summary>
        private bool CheckReelSpinning()
        {
            bool IsReelSpinning = false;
            for (int i = 0; i < reels.Length; i++)
            {
                if (reels[i].isReelSpinning())
                {
                    IsReelSpinning = true;
                    break;
                }
            }
            return IsReelSpinning;
        }

        private void StartReels()
        {
            for (int i = 0; i < reels.Length; i++)
            {
                reels[i].StartReelSpin();
                reels[i].SetEasing((int)easing);
            }
        }

        private void StopReels()
        {
            for (int i = 0; i < reels.Length; i++)
            {
                reels[i].StopTheWheel();
            }
        }

        /// <summary>
        /// Indices run five per row; for example, index 7 gives row 1, column 2, which is
        /// stopPointsRow2[2]. Indices of 20 and above are ignored.
        /// </summary>
        public void SetSymbolIndex(int index, SymbolType symbolType, RTR_LuckyLeaseGridSlot slot)
        {
            var row = index / 5;
            var column = index % 5;
            var symbolIndex = ConvertTheSymbolToIndex(symbolType);

            switch (row)
            {
                case 0:
                    stopPointsRow1[column] = symbolIndex;
                    break;

                case 1:
                    stopPointsRow2[column] = symbolIndex;
                    break;

                case 2:
                    stopPointsRow3[column] = symbolIndex;
                    break;

                case 3:
                    stopPointsRow4[column] = symbolIndex;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Lowercases the SymbolType name and parses it as SlotSymbols with the default
        /// case-sensitive TryParse; it returns -1 when nothing matches.
        /// </summary>
        private int ConvertTheSymbolToIndex(SymbolType symbolType)
        {
            if (Enum.TryParse(symbolType.ToString().ToLower(), out SlotSymbols slotSymbols))
            {
                return (int)slotSymbols;
            }

            return -1;
        }

        public void BonusRevealStopTheWheel()
        {
            if(IsBonusRevealed) return;

            IsBonusRevealed = true;
            StopTheReel();
        }

        public void SkipTheLuckyLeaseFeature()
        {
            for(int i = 0; i < reels.Length; ++i)
            {
                reels[i].Skip();
            }
        }

        /// <summary>
        /// With 5 reels, row 1 and column 2 give spawnPoints[7], which goes to reel 2 as its row 1
        /// slot.
        /// </summary>
        public void SetSpawnPoints()
        {
            int rowCount = 4;
            for (int row = 0; row < rowCount; row++)
            {
                for (int col = 0; col < reels.Length ; col++)
                {
                    int index = row * reels.Length + col;
                    reels[col].UpdateSpawnPoint(row, spawnPoints[index]);
                }
            }
        }

    }
}
