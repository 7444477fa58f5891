/*
 * Operator side menu that adds nothing to the OperatorSideMenu base class.
 */
using UnityEngine;

public class MainOperatorSideMenu : OperatorSideMenu
{
}
