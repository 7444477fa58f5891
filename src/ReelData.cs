/*
 * Editor-created asset storing the full symbol catalogue, a separate paying-symbol list, and reel
 * speed and bonus-stop tuning. Each lookup returns the sprite of the entry matching a SlotSymbols
 * value from its own list.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

[CreateAssetMenu(fileName = "ReelData", menuName = "Data/Game Reel Config Data")]
public class ReelData : ScriptableObject
{
    [Space] [Header("List of aviable type of symbol")]
    public List<SymbolsData> Symbols;

    [Space] [Header("List of aviable paying type of symbol")]
    public List<SymbolsData> nonBonusSymbol;
    
    public Sprite GetSymbolSprite(SlotSymbols slotSymbols)
    {
        // List.Find returns the first match, so a duplicate entry for the same symbol is never
        // reached; with no match it returns the element type's default.
        return Symbols.Find(Symbol => Symbol.SlotSymbols == slotSymbols).SymbolSprite;
    }
    public Sprite GetNonBonusSprite(SlotSymbols slotSymbols)
    {
        return nonBonusSymbol.Find(Symbol => Symbol.SlotSymbols == slotSymbols).SymbolSprite;
    }
    
    [Space][Header("Handle the Reel Moving Speed")][Range(15,100)]
    public float ReelMovingSpeed = 35;

    [Space][Header("Automate Reel Slow Down Speed")][Range(15,100)]
    public float ReelSlowDownSpeed = 35;
    
    [Space][Header("Manual Stop The Reel Stop Speed")][Range(15,100)]
    public float ReelStopSpeed = 20;
    
    [Space][Header("Manual Stop The Reel stop speed")][Range(15,50)]
    public float QuickStopSpeed = 20;
    
    [Space][Header("Automate The Reel stop speed")][Range(1,30)]
    public float DefaultStopSpeed = 20;
    
    /// <summary>
    /// BonusHieght, both durations and the two Ease values are DOTween settings for the bonus stop.
    /// </summary>
    [Space][Header("Reel Bonus Hieght Reel Stop")][Range(0,2)]
    public float BonusHieght = 0.8f;

    [Space][Range(0,2)]
    public float BonusDuration = 0.1f;
    [Space][Range(0,2)]
    public float BonusBackToPlaceDuration = 0.3f;
    public Ease BonusEaseType =Ease.InOutBounce;
    public Ease BonusEaseTypeComeBack = Ease.InBounce;
    
}
