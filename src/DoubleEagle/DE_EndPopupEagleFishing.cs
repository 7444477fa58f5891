/*
 * End popup for this bonus, using DE_PopupValueBase behaviour as it is.
 */
using TMPro;
using UnityEngine;

namespace DoubleEagle
{
    public class DE_EndPopupEagleFishing : DE_PopupValueBase
    {
    }
}
