/*
 * Meters side menu type that takes all its behavior from OperatorSideMenu.
 */
using UnityEngine;

public class MetersOperatorSideMenu : OperatorSideMenu
{
}
