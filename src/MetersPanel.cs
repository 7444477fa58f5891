using UnityEngine;

using UnityEngine.UI;

using System.Collections.Generic;



/// <summary>
/// Meters screen with its own side menu. Buttons and panels are paired by list index, so both lists
/// must be assigned in the same order and panels must be at least as long as buttons.
/// </summary>
public class MetersPanel : OperatorPanel

{

    [SerializeField] OperatorSideMenu mainSideMenu;

    [SerializeField] OperatorSideMenu thisSideMenu;



    [Header("Vertical Side Menu Buttons - Assign in order")]

    public List<Button> buttons;

    [Header("Screens - Assign in order")]

    public List<OperatorPanel> panels;



    void Awake()

    {

        AddButtonsListeners();

    }



    void AddButtonsListeners()

    {

		for(int i = 0; i < buttons.Count; i++)
		{
			// Each listener captures its own copy of the index, not the loop variable shared by
			// every iteration.
			int iLambda = i;
			buttons[iLambda].onClick.AddListener(() => { OnMenuButtonClick(buttons[iLambda]); });
		}

    }





    /// <summary>

    /// Description: Responds to any Main Menu Button pressed, activates its Panel and disables all others

    /// </summary>

    /// <param name="btn">Button clicked</param>

    public void OnMenuButtonClick(Button btn)

    {
		OperatorMenuScreen.playBtnSound();

        // Change button color

        SelectButton(btn);





        // Disable all panels

        DisableAllPanels();



        // Enable button panel

        int index = buttons.IndexOf(btn);

        // IndexOf returns -1 for a button that is not in the list, and indexing with -1 throws.
        panels[index].Activate();

    }



    /// <summary>

    /// Description: Changes button color once pressed

    /// </summary>

    /// <param name="btn">Button clicked</param>

    void SelectButton(Button btn)

    {

        // Set button color to white

        UnselectAllButtons();

        btn.image.color = new Color(1, 1, 1);

    }



    /// <summary>

    /// Description: Uses alpha value to unselect all buttons to allow changes

    /// </summary>

    void UnselectAllButtons()

    {

        foreach (var b in buttons)

        {

            // Alpha 0 makes unselected buttons transparent, and the selected one is then set back
            // to opaque white.
            b.image.color = new Color(1, 1, 1, 0);

        }

    }



    /// <summary>

    /// Description: Disables all Panels in main menu bar

    /// Usage: Class handles this function for all panel

    /// </summary>



    public void DisableAllPanels()

    {

        foreach (var p in panels)

        {

            p.Disable();

        }

    }



    /// <summary>

    /// Description: Activates the panel and swaps the main side menu for the meters side menu

    /// Usage: Class handles this function internally

    /// </summary>

    public override void Activate()

    {

        base.Activate();

        // Activate default 'first' panel

        OnMenuButtonClick(buttons[0]);

        // The main menu animates out first, and the side menus are swapped 0.2 s later so the hide
        // animation has time to play.
        mainSideMenu.Hide();
        InvokeAlternatives.Invoke(this, 0.2f, () => 
        {ShowMetersMenu();});
    }



    /// <summary>

    /// Description: Restores the main side menu and disables the panel

    /// Usage: Class handles this function internally

    /// </summary>

    public override void Disable()

    {
        // Leaving the panel swaps the menus at once, without the delay used in OnBackClick.
        mainSideMenu.gameObject.SetActive(true);
        thisSideMenu.gameObject.SetActive(false);

        base.Disable();

    }


    private void ShowMetersMenu()
    {
        thisSideMenu.gameObject.SetActive(true);
        mainSideMenu.gameObject.SetActive(false);
    }

    public void OnBackClick()
    {
        OperatorMenuScreen.playBtnSound();
        thisSideMenu.Hide();
        // Same 0.2 s delay as Activate, so the meters menu can animate out before the swap.
        InvokeAlternatives.Invoke(this, 0.2f, () => 
        {ShowMainMenu();});
    }

    private void ShowMainMenu()
    {
        thisSideMenu.gameObject.SetActive(false);
        mainSideMenu.gameObject.SetActive(true);
    }


}
