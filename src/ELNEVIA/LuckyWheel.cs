/*
 * Builds and spins a prize wheel. InitializeLuckyWheel splits 360 degrees evenly among
 * wheelPieces, clones one segment and one divider line per piece, and numbers the pieces from 1.
 * AssignSegment then writes a cash amount or a text prize into each segment's label, while the
 * intro and outro methods play Spine clips on five wheel parts and show or hide the segments.
 * SpinWheel (0-based index) and SkipWheel (1-based index) tween the circle to the inverse of the
 * chosen piece's placement angle plus whole turns, and m_isSpinning makes requests ignored while a
 * spin is running. When the tween ends, the registered stop callback fires and the winning
 * segment's highlight starts.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Spine.Unity;
using core.models;
using UnityEngine.Serialization;

namespace ELNEVIA {
    public class LuckyWheel : MonoBehaviour
    {
        [Header("References :")]
        [SerializeField] private GameObject m_linePrefab;
        [SerializeField] private Transform m_linesParent;

        [Space]
        [SerializeField] private Transform m_luckyWheelTransform;
        [SerializeField] private Transform m_wheelCircle;
        [SerializeField] private SegmentSetup m_wheelSegmentPrefab;
        [SerializeField] private Transform m_wheelSegmentParent;
        [SerializeField] private Collider2D m_TickerCollider2D;

        [Space]
        [Header("Spine Animation GameObject References : ")]
        [SerializeField] private SkeletonAnimation m_outerBorderSpine;
        [SerializeField] private SkeletonAnimation m_wheelBackgroundSpine;
        [SerializeField] private SkeletonAnimation m_borderDotsSpine;
        [SerializeField] private SkeletonAnimation m_tickerSpine;
        [SerializeField] private SkeletonAnimation m_centerFlowerSpine;

        [Space]
        [SerializeField] private AllWheelSpineClipReference m_allWheelSpineClipReference;

        [Space]
        [Header ("Ease")]
        [SerializeField] Ease m_spinEase = Ease.OutBounce;

        [Space]
        [Header("Audios")]
        [SerializeField] AudioSource m_AudioSource;
        [SerializeField] AudioClip m_TickAudioClip;


        [SerializeField] [Range(0, 1)] private float m_Volume = 0.5f; //The tick audio volume
        [SerializeField] [Range(-3, 3)] private float m_Pitch = 1f; //The tick audio pitch

        [Space]
        [Header("Picker wheel settings :")]
        [Range(1, 20)] public int m_SpinDuration = 8;
        /// <summary>
        /// Whole turns added before the stop angle; with the default 0, the wheel only travels to
        /// the chosen segment's angle.
        /// </summary>
        [SerializeField] private int m_numberOfWheelRotations = 0;
        /// <summary>
        /// Applied to m_luckyWheelTransform's x and y scale by OnValidate, so it takes effect when
        /// edited in the inspector.
        /// </summary>
        [SerializeField] [Range(1f, 4f)] private float m_wheelSize = 1f;

        [Space]
        [Header("Picker wheel pieces :")]
        public WheelSegment[] wheelPieces;

        /// <summary>
        /// Each callback is a single delegate that the OnWheelSpinStart and OnWheelSpinStop setters
        /// replace rather than add to.
        /// </summary>
        private Action OnSpinWheelStartEvent;
        private Action<WheelSegment> OnSpinWheelEndEvent;

        private bool m_isSpinning = false;

        public bool IsSpinning { get { return m_isSpinning; } }

        /// <summary>
        /// Segment size is interpolated between these limits by piece count: 2 or fewer pieces get
        /// m_SegmentMaxSize, 16 or more get m_SegmentMinSize.
        /// </summary>
        private const int c_SEGMENTS_MIN = 2, c_SEGMENTS_MAX = 16;
        private Vector2 m_SegmentMinSize = new Vector2(81f, 146f);
        private Vector2 m_SegmentMaxSize = new Vector2(144f, 213f);

        /// <summary>
        /// Set by InitializeLuckyWheel and read by CreateSegment, SpinWheel and SkipWheel; e.g. 8
        /// pieces give 45, a half of 22.5 and a padded half of 16.875.
        /// </summary>
        private float m_pieceAngle;
        private float m_halfPieceAngle;
        private float m_halfPieceAngleWithPaddings;

        private readonly double m_AccumulatedWeight;
        private readonly System.Random m_Random = new System.Random();

        /// <summary>
        /// Set when a spin starts, so WheelOutroAnimation can play the outro on the winner; it
        /// stays null until the first spin.
        /// </summary>
        public WheelSegment currentSegment;
        private readonly TicketFreePlayEntryModel _freeplaysData;

        public float textTime = 0.3f;
        private bool isMini = false;

        private void Start()
        {
            // Clears any start callback before building the wheel.
            OnWheelSpinStart(null);
            this.InitializeLuckyWheel();
        }

        public void InitializeLuckyWheel()
        {
            // The angles must be computed before GenerateLuckyWheel, because CreateSegment places
            // the segments and lines with them.
            m_pieceAngle = 360f / wheelPieces.Length;
            m_halfPieceAngle = m_pieceAngle / 2f;
            m_halfPieceAngleWithPaddings = m_halfPieceAngle - (m_halfPieceAngle / 4f);
            GenerateLuckyWheel();
            // Runs after generation so that each piece already has its SelectedSegment; it assigns
            // the 1-based Index that SkipWheel expects.
            CalculateWeightsAndIndices();
            AudioSetup();
        }

        private void AudioSetup()
        {
            m_AudioSource.clip = m_TickAudioClip;
            m_AudioSource.volume = m_Volume;
            m_AudioSource.pitch = m_Pitch;
        }

        public void WheelIntroAnimation()
        {
            m_TickerCollider2D.enabled = true;
            // Each of the five Spine objects plays its intro clip once on track 0, replacing
            // whatever that track was playing.
            m_outerBorderSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.outerSpineReference.introAnim.name, false);
            m_wheelBackgroundSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.wheelSpineReference.introAnim.name, false);
            m_borderDotsSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.borderDotsSpineReference.introAnim.name, false);
            m_tickerSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.tickerSpineReference.introAnim.name, false);
            m_centerFlowerSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.centerFlowerSpineReference.introAnim.name, false);
            // The three scale tweens on each segment are all started at once on the same
            // transform.
            foreach(WheelSegment wheel in wheelPieces)
            {
                Tweener seq = wheel.SelectedSegment.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
                Tweener seq2 = wheel.SelectedSegment.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.5f).SetEase (Ease.OutBack);
                Tweener seq3 = wheel.SelectedSegment.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
            }

            // Invoke finds the method by its string name, so renaming ShowWheelSegments would stop
            // the segments from appearing.
            Invoke("ShowWheelSegments", 0.9f);
        }

        private void ShowWheelSegments()
        {
            m_wheelSegmentParent.gameObject.SetActive(true);
        }

        private void HideWheelSegments()
        {
            m_wheelSegmentParent.gameObject.SetActive(false);
        }
        public void WheelOutroAnimation()
        {
            // Ends the previous winner's highlight first; it is skipped when no spin has happened
            // yet.
            currentSegment?.SelectedSegment.OutroSelectedSegment();
            m_outerBorderSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.outerSpineReference.outroAnim.name, false);
            m_wheelBackgroundSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.wheelSpineReference.outroAnim.name, false);
            m_borderDotsSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.borderDotsSpineReference.outroAnim.name, false);
            m_tickerSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.tickerSpineReference.outroAnim.name, false);
            m_centerFlowerSpine.AnimationState.SetAnimation(0, m_allWheelSpineClipReference.centerFlowerSpineReference.outroAnim.name, false);

            foreach (WheelSegment wheel in wheelPieces)
            {
                Tweener seq = wheel.SelectedSegment.transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), m_allWheelSpineClipReference.wheelSpineReference.outroAnim.Animation.Duration).SetEase(Ease.OutBack);
            }

            // Hides the segment parent after the wheel-background intro clip length minus 0.5 s.
            Invoke("HideWheelSegments", m_allWheelSpineClipReference.wheelSpineReference.introAnim.Animation.Duration - 0.5f);
        }
		
		public void ResetWheel()
		{
			// Puts the circle back at zero rotation, so the next spin's absolute target angle
			// starts from a known position.
			m_wheelCircle.transform.rotation = Quaternion.identity;
			foreach (WheelSegment wheelSegment in wheelPieces)
            {
            // Only clears each segment's label text; the argument is not used by ToggleWheel.
            wheelSegment.SelectedSegment.ToggleWheel(false);
            }

            Debug.Log("Wheel is resetted");
		}

        private void GenerateLuckyWheel()
        {
            // The field is overwritten with a fresh clone so that the resize below affects only
            // that clone; every segment is then cloned from it and inherits the size.
            m_wheelSegmentPrefab = InstantiatePiece();
            
            var childParent = m_wheelSegmentPrefab.GetChildParent();
            // Example: 8 pieces gives InverseLerp(2, 16, 8) ≈ 0.43, so t ≈ 0.57, x ≈ 81 + 63 ×
            // 0.57 ≈ 117 and y ≈ 146 + 67 × 0.57 ≈ 184. Fewer pieces produce larger segments.
            float x = Mathf.Lerp(m_SegmentMinSize.x, m_SegmentMaxSize.x, 1 - Mathf.InverseLerp(c_SEGMENTS_MIN, c_SEGMENTS_MAX, wheelPieces.Length));
            float y = Mathf.Lerp(m_SegmentMinSize.y, m_SegmentMaxSize.y, 1 - Mathf.InverseLerp(c_SEGMENTS_MIN, c_SEGMENTS_MAX, wheelPieces.Length));
            childParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
            childParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);

            for (int i = 0; i < wheelPieces.Length; i++)
            {
                CreateSegment(i);
            }

            // Removes the sizing clone, leaving only the per-piece segments under
            // m_wheelSegmentParent.
            Destroy(m_wheelSegmentPrefab.gameObject);
        }

        private void CreateSegment(int index)
        {
            var wheel = wheelPieces[index];
            var selectedSegment = InstantiatePiece();
            // Stores the colour that later selects this segment's Spine clips and clears the
            // label; the 0 prize is not used here.
            selectedSegment.SetSegment(wheel.SegmentColor, 0);
            wheel.SelectedSegment = selectedSegment;
            Debug.Log("Segment generation Function index :- " + index + " and color" + wheel.SegmentColor);

            GameObject line = GameObject.Instantiate(m_linePrefab, m_linesParent.position, Quaternion.identity, m_linesParent);
            // The line is turned by an extra half piece so it sits on the border between segment
            // index and segment index + 1. With 45° pieces, index 0 gets its line at 22.5°.
            line.transform.RotateAround(m_wheelSegmentParent.position, Vector3.back, (m_pieceAngle * index) + m_halfPieceAngle);
            wheel.Angle = m_pieceAngle * index;
            // Rotating about Vector3.back turns the segment clockwise by pieceAngle × index around
            // the parent's centre; SpinWheel undoes this angle to bring the segment to the stop
            // position.
            selectedSegment.transform.RotateAround(m_wheelSegmentParent.position, Vector3.back, (m_pieceAngle * index));
        }

        /// <summary>
        /// segmentValues is read by the same position as wheelPieces, so it needs at least
        /// wheelPieces.Length entries or the loop throws IndexOutOfRangeException.
        /// </summary>
        public void AssignSegment(string[] segmentValues)
        {
            isMini = true;
            if (wheelPieces.Length > 0)
            {
                for (int i = 0; i < wheelPieces.Length; i++)
                {
                    if (wheelPieces[i] != null)
                    {
                        string segmentStr = null;
                        int segmentValue = 0;
                        // A numeric string becomes a cash prize, while -1 leaves that segment's
                        // label as it is. Any other string, for example a jackpot name, is shown
                        // as text and sets no prize amount.
                        if (int.TryParse(segmentValues[i], out segmentValue))
                        {
                            segmentValue = int.Parse(segmentValues[i]);
                            if (segmentValue != -1)
                            {
                                if (wheelPieces[i].SelectedSegment != null)
                                {
                                    wheelPieces[i].SelectedSegment.AssignSegmentValue(segmentValue, ref isMini);
                                }
                            }
                        }
                        else
                        {
                            segmentStr = segmentValues[i];
                            if (wheelPieces[i].SelectedSegment != null)
                            {
                                wheelPieces[i].SelectedSegment.Setjackpot(segmentStr);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Wheel Segment is null");
                    }
                }
            }
            else
            {
                Debug.LogError("No pieces");
            }
        }

        /// <summary>
        /// Maps jackpot codes p12–p15 to 500, 1000, 5000 and 10000; any other string, including
        /// null, gives 1000.
        /// </summary>
        private static int PaytableJackpotValues(string type)
        {
            if (type == "p12")
            {
                return 500;
            }
            if (type == "p13")
            {
                return 1000;
            }
            if (type == "p14")
            {
                return 5000;
            }
            if (type == "p15")
            {
                return 10000;
            }

            return 1000;
        }

        /// <summary>
        /// Clones whatever m_wheelSegmentPrefab currently points to, which during
        /// GenerateLuckyWheel is the resized clone.
        /// </summary>
        private SegmentSetup InstantiatePiece()
        {
            return GameObject.Instantiate(m_wheelSegmentPrefab, m_wheelSegmentParent.position, Quaternion.identity, m_wheelSegmentParent);
        }

        public void SpinWheel(int index)
        {
            // The ticker collider is enabled even when the spin is refused because one is already
            // running.
            m_TickerCollider2D.enabled = true;
            if (!m_isSpinning)
            {
                m_isSpinning = true;

                OnSpinWheelStartEvent?.Invoke();

                WheelSegment piece = wheelPieces[index];
                currentSegment = piece;

                // Example: 8 pieces, index 2, 5 rotations gives stopAngle = 1800 − 90 = 1710, and
                // the offset below lands in [−11.25, 11.25]. The circle's z target is −1710, which
                // is the segment's −90 placement rotation undone modulo full turns.
                float angle = -(m_pieceAngle * index);

                float stopAngle = 360f * m_numberOfWheelRotations + angle;

                // Randomize stop angle within the segment
                float randomOffset = UnityEngine.Random.Range(-m_pieceAngle * 0.25f, m_pieceAngle * 0.25f);
                // A quarter-piece offset stays inside the segment, since the divider lines sit
                // half a piece from its centre.
                stopAngle += randomOffset;

                Vector3 targetRotation = Vector3.back * stopAngle;

                // FastBeyond360 makes DOTween perform the whole-turn part of the angle instead of
                // taking the shortest path to the final orientation.
                m_wheelCircle.DORotate(targetRotation, m_SpinDuration, RotateMode.FastBeyond360)
                    .SetEase(m_spinEase)
                    .OnComplete(() =>
                    {
                        m_TickerCollider2D.enabled = false;
                        // The flag is cleared before the callback, so a handler may start another
                        // spin right away.
                        m_isSpinning = false;

                        OnSpinWheelEndEvent?.Invoke(piece);
                        piece.SelectedSegment.IntroSelectedSegment();
                        // Logs a game recall entry with the winning segment's numeric prize, which
                        // stays 0 for a segment that only received text.
                        Singleton<AbstractGameController>.Instance.TakeGameRecall(string.Format("Wheel Feature prize awarded {0}", piece.SelectedSegment.GetSegmentPrize()), 0.3f);
                    });
            }
        }


        public void OnWheelSpinStart(Action action)
        {
            OnSpinWheelStartEvent = action;
        }

        public void OnWheelSpinStop(Action<WheelSegment> action)
        {
            OnSpinWheelEndEvent = action;
        }

        /// <summary>
        /// Picks the first piece whose Weight is at least a random fraction of m_AccumulatedWeight,
        /// and falls back to index 0.
        /// </summary>
        private int GetRandomSegmentIndex()
        {
            double r = m_Random.NextDouble() * m_AccumulatedWeight;
            for (int i = 0; i < wheelPieces.Length; i++)
                if (wheelPieces[i].Weight >= r)
                    return i;

            return 0;
        }

        private void CalculateWeightsAndIndices()
        {
            for (int i = 0; i < wheelPieces.Length; i++)
            {
                var piece = wheelPieces[i];
                piece.Weight = m_AccumulatedWeight;
                // Index is 1-based, matching the decrement in SkipWheel.
                piece.Index = i + 1; // Assigning the index to each piece
            }
        }

        /// <summary>
        /// Same landing logic as SpinWheel, but it takes a 1-based index, finishes in 0.1 s and
        /// logs no game recall. An index of 0 becomes −1 and throws.
        /// </summary>
        public void SkipWheel(int index)
        {
            m_TickerCollider2D.enabled = true;
            if (!m_isSpinning)
            {
                m_isSpinning = true;

                OnSpinWheelStartEvent?.Invoke();

                index--;

                WheelSegment piece = wheelPieces[index];
                currentSegment = piece;

                float angle = -(m_pieceAngle * index);

                float stopAngle = 360f * m_numberOfWheelRotations + angle;

                // Randomize stop angle within the segment
                float randomOffset = UnityEngine.Random.Range(-m_pieceAngle * 0.25f, m_pieceAngle * 0.25f);
                stopAngle += randomOffset;

                Vector3 targetRotation = Vector3.back * stopAngle;

                m_wheelCircle.DORotate(targetRotation, .1f, RotateMode.FastBeyond360)
                    .SetEase(m_spinEase)
                    .OnComplete(() =>
                    {
                        m_TickerCollider2D.enabled = false;
                        m_isSpinning = false;

                        OnSpinWheelEndEvent?.Invoke(piece);
                        piece.SelectedSegment.IntroSelectedSegment();
                    });
            }
        }
        

        /// <summary>
        /// Runs in the editor when inspector values change, so the scale preview updates without
        /// entering play mode.
        /// </summary>
        private void OnValidate()
        {
            if (m_luckyWheelTransform != null)
            {
                // Set the scale of the Lucky wheel Transform
                m_luckyWheelTransform.localScale = new Vector3(m_wheelSize, m_wheelSize, 1f);
            }
        }
    }
}
