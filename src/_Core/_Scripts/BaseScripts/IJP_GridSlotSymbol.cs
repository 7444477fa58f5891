/*
 * Sprite-based grid symbol whose appear and hide transitions are driven by Playable timelines and
 * whose sprite comes from the active game's symbol presets. Appear and Hide each subscribe a
 * one-shot stopped handler before playing, so the matching end event fires when the timeline
 * finishes. Symbol types p10 to p13 draw the sprite of a separately stored final symbol type, so
 * SetFinalSymbol must be called before SetSymbol for them. Empty virtual hooks let subclasses
 * react to spin type, final sprite and landing.
 */
using _Core._Scripts.Utility;
using UnityEngine;
using UnityEngine.Playables;
using Debug = UnityEngine.Debug;

namespace _Core._Scripts.BaseScripts
{
    public class IJP_GridSlotSymbol : SpriteSlotSymbolBase
    {
        [Header("Animation Timelines")] 
        [SerializeField] protected PlayableDirector hideDirector;
        [SerializeField] protected PlayableDirector appearDirector;
        [SerializeField] protected PlayableDirector symbolAnimationDirector;
        
        [SerializeField]  protected SymbolType finalSymbolType;
        [SerializeField] public SymbolType symbolType;

        [SerializeField] private int symbolIndex;
        [SerializeField] private Transform parent;
        
        public override void Appear()
        {
            UpdateGameSpinType();
            InvokeOnAppearBeginEvent();
            appearDirector.stopped += OnAppearDirectorStopped;
            appearDirector.Play();
        }

        public virtual void UpdateGameSpinType()
        {
        }
        
        public virtual void UpdateGameFinalSprite()
        {   
            
        }

        /// <summary>
        /// Runs once per appear. It unsubscribes first, then triggers the landing animation before
        /// announcing that appearing has ended.
        /// </summary>
        protected void OnAppearDirectorStopped(PlayableDirector playableDirector)
        {
            playableDirector.stopped -= OnAppearDirectorStopped;
            TriggerLandingAnimation();
            InvokeOnAppearEndEvent();
        }

        public override void Hide()
        {
            UpdateGameSpinType();
            InvokeOnHideBeginEvent();
            hideDirector.stopped += OnHideDirectorStopped;
            hideDirector.Play();
            
            // ResetAnimation runs right after the hide timeline starts and again when it stops.
            ResetAnimation();
        }

        protected void OnHideDirectorStopped(PlayableDirector playableDirector)
        {   
            ResetAnimation();
            playableDirector.stopped -= OnHideDirectorStopped;
            InvokeOnHideEndEvent();
            Debug.Log("HIDE DIRECTOR...");
        }

        public override void SetSymbol(SymbolType type)
        {
            base.SetSymbol(type);
            symbolType = type;
            // For p10 to p13 the sprite comes from finalSymbolType, not from type, while
            // symbolType still records type.
            if (type is SymbolType.p10 or SymbolType.p11 or SymbolType.p12 or SymbolType.p13)
            {
                UpdateASprite();
                return;
            }

            var symbolPreset = PulltabsPlayer.Instance.ActiveGameData.GetSymbolPresets(symbolType);
			// With no preset for the type, the previous sprite stays.
			if (symbolPreset == null)
			    return;

            m_SpriteRenderer.sprite = symbolPreset.sprite;
        }

        public void SetFinalSymbol(SymbolType type)
        {
            finalSymbolType = type;
        }
        
        /// <summary>
        /// The UpdateGameFinalSprite hook runs only after a preset sprite was applied.
        /// </summary>
        public void UpdateASprite()
        {   
            var symbolPreset = PulltabsPlayer.Instance.ActiveGameData.GetSymbolPresets(finalSymbolType);

            if (symbolPreset == null)
			    return;

            m_SpriteRenderer.sprite = symbolPreset.sprite;
            
            UpdateGameFinalSprite();
        }

        public void ToggleSprite(bool toggle)
        {
            m_SpriteRenderer.enabled = toggle;
        }

        public void UpdateRandomSprite(Sprite sprite)
        {   
            m_SpriteRenderer.sprite = sprite;
        }
        
        public virtual void TriggerLandingAnimation()
        {
            
        }

        public override void Appear(bool immediate = false)
        {
            base.Appear(immediate);
        }
    }
}
