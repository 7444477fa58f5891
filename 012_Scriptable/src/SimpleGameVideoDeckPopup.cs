public class SimpleGameVideoDeckPopup : VideoDeckPopupBase
{
    
}
