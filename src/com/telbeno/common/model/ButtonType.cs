/*
 * Two kinds of input control: BUTTON, the default, and KEY.
 */
namespace com.telbeno.common.model
{
    public enum ButtonType
    {
        BUTTON,
        KEY
    }
}
