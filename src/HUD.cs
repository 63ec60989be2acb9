/*
 * Drives the level's on-screen interface. UpdateState picks the top-level panel from the level's
 * lost, won and edit-mode flags, and in edit mode it fills in the budget, the start button, the
 * per-tile edit panels and a tip. The button handlers forward each press to LevelUIManager, and
 * most then call UpdateState so the panels follow the new level state. Game speed always goes
 * through SetSpeedText, which writes the label and sets Level.instance.GameSpeed, while lastSpeed
 * remembers the speed from before a pause. PushAlert queues alerts, and OnGUI draws them with
 * immediate-mode GUI while edit mode is on, fading them in and out over alertDuration seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class HUD : MonoBehaviour{
    // Define the UI components used to display budget, speed, tips and alerts.

    [SerializeField]
    private GameObject editModeObject;
    [SerializeField]
    private GameObject nonEditModeObject;
    [SerializeField]
    private GameObject winObject;
    [SerializeField]
    private GameObject loseObject;

    [SerializeField]
    private Button editPanel;
    [SerializeField]
    private GameObject openEditPanel;
    [SerializeField]
    private GameObject guardEditPanel;
    [SerializeField]
    private GameObject CameraEditPanel;
    [SerializeField]
    private GameObject TerminalEditPanel;

    [SerializeField]
    // Building buttons
    private TooltipButton guardButton;

    [SerializeField]
    private TooltipButton terminalButton;

    [SerializeField]
    private TooltipButton cameraButton;


    [SerializeField]
    private TooltipButton walkToggleButton;

    [SerializeField]
    private Image tipBox;

    [SerializeField]
    private Text budgetText;

    [SerializeField]
    private Button startButton;

    // Speed control buttons, text, image
    [SerializeField]
    private Text speedText;
    [SerializeField]
    private Image pauseButtonImage;

    private Text tipText; // Tip box content text.

    private GUIStyle bbStyle;
    private GUIStyle alertStyle;
    private string alertText;
    /// <summary>
    /// Seconds left on the current alert. It counts down only while ShowAlert draws, so it keeps
    /// its value while edit mode is off.
    /// </summary>
    private float alertTimer;
    /// <summary>
    /// Speed to go back to when unpausing. SetSpeedText stores the running speed here when it
    /// switches to 0.
    /// </summary>
    private float lastSpeed = 1.0f;
    /// <summary>
    /// Full alert lifetime in seconds. The first and last tenth of it, 0.6 seconds at this value,
    /// are used for fading.
    /// </summary>
    private float alertDuration = 6.0f;

    void Awake()
    {
        // Cached here because TipBox writes into it. Awake runs before Start, and Start's first
        // UpdateState can reach TipBox.
        tipText = tipBox.GetComponentInChildren<Text>();
    }
    /// <summary>
    /// The checks run in the order lost, won, edit mode, then play. A lost level therefore shows
    /// only the lose screen even if edit mode is still set.
    /// </summary>
    public void UpdateState()
    {
        Tile selectedTile = LevelUIManager.instance.selectedTile;

        if (Level.instance.Lost)
        {
            nonEditModeObject.SetActive(false);
            editModeObject.SetActive(false);
            winObject.SetActive(false);
            loseObject.SetActive(true);
        }
        else if (Level.instance.Won)
        {
            nonEditModeObject.SetActive(false);
            editModeObject.SetActive(false);
            loseObject.SetActive(false);
            winObject.SetActive(true);
        }
        
        else if (LevelUIManager.instance.EditMode)
        {
            if (!editModeObject.activeSelf)
            {
                editModeObject.SetActive(true);
            }
            nonEditModeObject.SetActive(false);
            budgetText.text = "Budget\n" + Level.instance.Budget;

            // Disable the start button if there are no defences, enable it otherwise.
            if (Level.instance.GetListOfDefence().Count > 0)
            {
                startButton.gameObject.SetActive(true);
            }
            else
            {
                startButton.gameObject.SetActive(false);
            }
            

            // Populate the edit window with info about the tile, if there is one...

            if (selectedTile != null)
            {
                if (!editPanel.gameObject.activeSelf)
                {
                    editPanel.gameObject.SetActive(true);
                }
                if (LevelUIManager.instance.selectedTile.Open)
                {
                    openEditPanel.SetActive(true);
                    // A terminal can be placed only while the level has none and the tile directly
                    // below the selection is open. Cameras need an existing terminal, so each
                    // button stays locked until its condition holds.
                    if (Level.instance.GetNumberOfEntity(typeof(Terminal)) == 0 && selectedTile.Down != null && selectedTile.Down.Open)
                        terminalButton.button.interactable = true;
                    else
                        terminalButton.button.interactable = false;
                    if (Level.instance.GetNumberOfEntity(typeof(Terminal)) > 0)
                        cameraButton.button.interactable = true;
                    else
                        cameraButton.button.interactable = false;
                }
                else
                {
                    openEditPanel.SetActive(false);
                }
                
                if(selectedTile.structure != null)
                {
                    // The type is compared exactly. Any structure other than a plain Terminal,
                    // including a subclass of it, gets the camera panel.
                    if (selectedTile.structure.GetType() == typeof(Terminal))
                    {
                        TerminalEditPanel.SetActive(true);
                        CameraEditPanel.SetActive(false);
                    }
                    else
                    {
                        TerminalEditPanel.SetActive(false);
                        CameraEditPanel.SetActive(true);
                    }
                }
                else
                {
                    TerminalEditPanel.SetActive(false);
                    CameraEditPanel.SetActive(false);
                }
                

                // The guard panel shows only on tiles with no structure. A tile holding both a
                // structure and a guard shows the structure's panel instead.
                if (selectedTile.structure == null && selectedTile.guard != null)
                {
                    guardEditPanel.SetActive(true);
                }
                else
                {
                    guardEditPanel.SetActive(false);
                }
            }
            else
            {
                editPanel.gameObject.SetActive(false);
            }
            TipBox();
        }
        // Don't show any edit buttons when the game isn't paused.
        else
        {
            if (!nonEditModeObject.activeSelf)
            {
                nonEditModeObject.SetActive(true);
            }
            editModeObject.SetActive(false);
            // Re-applying the current speed through SetSpeedText keeps the label and pause icon in
            // step with the level each time the state refreshes.
            SetSpeedText(Level.instance.GameSpeed);
        }
    }
    
    #region Event handlers

    // Handlers for creating, rotating, or removing defences.
    public void GuardButtonPressed()
    {
        LevelUIManager.instance.GuardButtonPressed();
        UpdateState();
    }
    public void TerminalButtonPressed()
    {
        LevelUIManager.instance.TerminalButtonPressed();
        UpdateState();
    }
    public void CameraButtonPressed()
    {
        LevelUIManager.instance.CameraButtonPressed();
        UpdateState();
    }
    /// <summary>
    /// A structure takes precedence over a guard on the same tile. Removing a guard goes through
    /// the manager's GuardButtonPressed, not a separate remove call.
    /// </summary>
    public void RemoveButtonPressed()
    {
        Tile selectedTile = LevelUIManager.instance.selectedTile;

        if (selectedTile != null)
        {
            if (selectedTile.structure != null)
            {
                LevelUIManager.instance.RemoveStructureButtonPressed();

            }
            else if(selectedTile.guard != null)
            {
                LevelUIManager.instance.GuardButtonPressed();
            }
            else
            {
                Debug.LogError("Shoudn't have been able to click that");
            }
        }
        else
        {
            Debug.LogError("Shoudn't have been able to click that");
        }
        UpdateState();
    }

    public void RotateButtonPressed()
    {
        // Uses the same structure-before-guard precedence as removal, routed to the manager's
        // rotate handlers.
        Tile selectedTile = LevelUIManager.instance.selectedTile;

        if (selectedTile != null)
        {
            if (selectedTile.structure != null)
            {
                LevelUIManager.instance.RotateStructureButtonPressed();

            }
            else if (selectedTile.guard != null)
            {
                LevelUIManager.instance.RotateGuardButtonPressed();
            }
            else
            {
                Debug.LogError("Shoudn't have been able to click that");
            }
        }
        else
        {
            Debug.LogError("Shoudn't have been able to click that");
        }
    }

    // Handlers for modifying path nodes.

    public void ClearRouteButtonPressed()
    {
        LevelUIManager.instance.ClearRouteButtonPressed();
    }
    public void ToggleRouteModeButtonPressed()
    {
        // Flips the manager's current mode and refreshes the toggle button to match.
        ToggleRouteModeButtonPressed(!LevelUIManager.instance.SetWalk);
    }

    public void ToggleRouteModeButtonPressed(bool walk)
    {
        // Sets the mode directly, then swaps the toggle's sprite and label to show the mode now in
        // force. The sprite is loaded by path from a Resources folder.
        LevelUIManager.instance.SetWalk = walk;
        Sprite img;
        string txt;
        if (walk)
        {
            img = Resources.Load<Sprite>("Art/PathNode");
            txt = "Walk Mode";
        }
        else
        {
            img = Resources.Load<Sprite>("Art/sight_node");
            txt = "Look Mode";
        }

        walkToggleButton.buttonImage.sprite = img;
        walkToggleButton.buttonText.text = txt;
    }

    // Pause/play or increase/decrease the game speed.
    public void SpeedChangeButtonPressed(int i)
    {
        // Starts from the current speed, so a direction that finds no matching step re-applies the
        // same value.
        float speed = Level.instance.GameSpeed;
        // 0 is pause/play.
        if (i == 0)
        {
            if (speed == 0)
                speed = lastSpeed; // Restore the previous speed.
            else
                speed = 0;
        }
        // Less than 0 is slower.
        else if (i < 0)
        {
            // Every listed speed below the current one overwrites the result, so the last such
            // entry wins. If Level.Speeds held 1, 2 and 4, speed 2 would become 1, and speed 1
            // would stay 1.
            foreach (float s in Level.Speeds)
            {
                if (s < Level.instance.GameSpeed)
                    speed = s;
            }
        }
        // Greater than 1 is faster.
        else if (i > 1)
        {
            // Takes the first listed speed above the current one and stops. With 1, 2 and 4 at
            // speed 2 this gives 4, and at 4 the speed stays put.
            foreach (float s in Level.Speeds)
            {
                if (s > Level.instance.GameSpeed)
                {
                    speed = s;
                    break;
                }
            }
        }
        // Updates the display and applies the new speed to the level in one call.
        SetSpeedText(speed);
    }

    // Return to the main menu.
    public void RestartButtonPressed()
    {
        Application.LoadLevel("MainMenu");
    }

    // Displays the speed on the HUD, and updates the level to that speed.
    public void SetSpeedText(float speed)
    {
        if (speed == 0)
        {
            // The running speed is saved before the level speed is overwritten below. The save is
            // skipped when the level is already paused, so a second pause cannot store 0 as the
            // speed to restore.
            if (Level.instance.GameSpeed != 0)
                lastSpeed = Level.instance.GameSpeed;
            // Play
            pauseButtonImage.sprite = Resources.Load<Sprite>("Art/UI/gamespeed1");
        }
        else
            // Pause
            pauseButtonImage.sprite = Resources.Load<Sprite>("Art/UI/gamespeed0");

        // Produces labels such as "0x" when paused or "2x" at double speed.
        speedText.text = speed + "x";
        Level.instance.GameSpeed = speed;
    }
    #endregion
    void Start()
    {
        UpdateState();
        // Tooltip figures come from the factory prefabs, so they show whatever cost, speed and
        // capture time those prefabs are set up with.
        Guard example = EntityFactory.instance.GetPrefab<Guard>();
        string colour = "#00FA68";
        string guardTipboxText = "Basic guard. Will capture intruders on sight. May be given a patrol route."
            + "\n\n<color=" + colour + ">Cost: " + example.cost + "</color>"
            + "\n<color=" + colour + ">Speed: " + example.speed + ", Capture Time: " + example.captureTime + "</color>";
        guardButton.tooltipText.text = guardTipboxText;

        // The terminal tip mixes sources: its cost comes from the Terminal entity, while speed and
        // capture time come from the TerminalGuard prefab.
        example = EntityFactory.instance.GetPrefab<TerminalGuard>();
        string terminalTipText = "Monitoring Terminal + guard to chase intruders spotted on camera. Requires open tile below it.\n"
            + "<color=" + colour + ">Cost: "
            + EntityFactory.instance.GetCost<Terminal>()
            + "</color>\n<color=" + colour + ">Speed: " + example.speed + ", Capture Time: " + example.captureTime + "</color>";
        terminalButton.tooltipText.text = terminalTipText;

        string cameraTipText = "Watches for intruders and alerts terminal if one is spotted.\n\n"
            + "<color=" + colour + ">Cost: "
            + EntityFactory.instance.GetCost<SecurityCamera>()
            + "</color>\n";
        cameraButton.tooltipText.text = cameraTipText;

        bbStyle = new GUIStyle();
        GUIStyleState state = bbStyle.hover;
        bbStyle.active = state;
        bbStyle.normal = state;
        alertStyle = new GUIStyle();
        alertStyle.wordWrap = true;
        alertStyle.alignment = TextAnchor.MiddleCenter;
        alertStyle.fontStyle = FontStyle.Bold;
        alertStyle.normal.textColor = Color.white;
        alertStyle.fontSize = 16;
    }

    // Imguis always draw over the top of any menus we have, but we want our tooltip to remain visible as a sort of sticky HUD,
    // So I put it here.
    void OnGUI()
    {
        // Alerts are drawn, and their timers advance, only in edit mode.
        if (LevelUIManager.instance.EditMode)
        {
            ShowAlert();
        }
    }

    // Put the popup tips here.
    void TipBox()
    {
        // Tips are chosen by priority: the later stages first, then an empty level, then a first
        // guard with no route, then the prompt to start.
        string tip = string.Empty;
        Guard guard = null;
        List<Guard> allGuards = Level.instance.GetListOfDefence<Guard>();
        // Only the first guard in the list is checked, and only when its exact type is Guard. A
        // TerminalGuard in first place never triggers the patrol-route tip.
        if (allGuards.Count > 0 && allGuards[0].GetType() != typeof(TerminalGuard))
        {
            guard = allGuards[0];
        }
        if (Level.instance.Stage == 2)
            tip = "Final stage! Add more defences and try to last the night without losing the last of your valuables. There will be a lot more intruders tonight.";
        else if (Level.instance.Stage == 1)
            tip = "Well done! Your budget has been increased based on the number of valuables you protected. Use your larger budget to increase security for tonight. There will be more of them this time.";
        else if (Level.instance.GetListOfDefence().Count == 0)
            tip = "It's your job to protect this place from intruders trying to steal those shiny valuables! To do this you're going to have to set up some security to guard them for tonight. Click on an open tile to select it, then place a guard.";
        else if (guard != null && guard.Path.Count == 0)
            tip = "Try right-clicking on open tiles to set a patrol route for your guard. You can tell it where to walk, where to look, or both! You can also left-click and drag to move your guard around.";
        else
            tip = "Press start on the top left to begin the night shift when you're happy with your security.";

        if (tip != string.Empty)
        {
            tipText.text = tip;
            tipBox.gameObject.SetActive(true);
        }
        else
        {
            tipBox.gameObject.SetActive(false);
        }
    }

    // These alerts are the popup bubbles that sometimes fade in at the centre of the screen with select, collected, or caught information.
    public void PushAlert(string text)
    {
        // A new alert replaces any alert on screen and restarts the full fade cycle.
        alertText = text;
        alertTimer = alertDuration;
    }
    void ShowAlert()
    {
        if (alertTimer > 0 && alertText != string.Empty)
        {
            // Fade in/out to keep the alert from suddenly appearing/disappearing.
            // OnGUI runs for several events a frame; the timer counts down on the repaint alone.
            if (Event.current.type == EventType.Repaint)
                alertTimer -= Time.deltaTime;
            Color originalColor = GUI.color;
            Color col = originalColor;
            // With the 6-second duration the fade window is 0.6 seconds. At 5.7 seconds left the
            // alpha is (6 - 5.7) / 0.6 = 0.5 while fading in, and at 0.3 seconds left it is 0.3 /
            // 0.6 = 0.5 while fading out. Between those points the alpha stays as GUI.color had
            // it.
            if (alertTimer < alertDuration / 10)
                col.a = alertTimer / (alertDuration / 10);
            else if (alertTimer > alertDuration - (alertDuration / 10))
                col.a = (alertDuration - alertTimer) / (alertDuration / 10);
            GUI.color = col;

            // Calculate the size based on the text content.
            GUIContent content = new GUIContent(alertText);
            // The measured text size is padded by 5 pixels on each side, and the resulting box is
            // centred on the screen.
            Vector2 size = alertStyle.CalcSize(content);

            // Draw a background box of the correct size, then overlay the text.
            Rect alertBox = new Rect(
                Screen.width / 2f - size.x / 2 - 5,
                Screen.height / 2f - size.y / 2 - 5,
                size.x + 10,
                size.y + 10);

            // Inside the group, positions are relative to the box's corner. The background is
            // therefore drawn at 0,0 and the label is inset by the 5-pixel padding.
            GUI.BeginGroup(alertBox);
            alertBox.y = alertBox.x = 0;
            BackgroundBox(alertBox);

            alertBox.y = alertBox.x = 5; alertBox.width = size.x; alertBox.height = size.y;
            GUI.Label(alertBox, content, alertStyle);
            GUI.EndGroup();
            // Restoring the colour keeps the fade from tinting any GUI drawn later.
            GUI.color = originalColor;
        }
    }
    /// <summary>
    /// Draws an empty box and returns the rect it was given, unchanged.
    /// </summary>
    Rect BackgroundBox(Rect rect)
    {
        return BackgroundBox(rect, GUIContent.none);
    }
    Rect BackgroundBox(Rect rect, GUIContent content)
    {
        GUI.Box(rect, content);

        return rect;
    }
}
