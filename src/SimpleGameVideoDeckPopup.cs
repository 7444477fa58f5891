/// <summary>
/// Concrete popup that adds nothing to the VideoDeckPopupBase fade behaviour.
/// </summary>
public class SimpleGameVideoDeckPopup : VideoDeckPopupBase
{
    
}
