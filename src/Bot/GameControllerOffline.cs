/*
 * Runs one offline level of a grid robot puzzle. Start reads the current mission level from
 * GameManager, builds the map grid, places the draggable robot on its start cell and loads the map
 * and settings sprites. The player builds a queue with AddAction, RemoveAction and ClearActions
 * and picks a repeat count. PerformActions then starts a coroutine that animates each queued move
 * in order, repeating the whole list _repeat times. At the end IsSuccess compares the robot's
 * displacement with the end cell to pick the success or failure popup. The shared _inAction flag
 * keeps the queue and the repeat count unchanged while a run is playing.
 */
using System.Collections;
using System.Collections.Generic;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Challenges.Scripts;
using static GameUtility;


namespace Bot
{
public class GameControllerOffline : MonoBehaviour
{
    public GameObject successPopup;
    public GameObject failurePopup;
    public GameObject actionBtnForward;
    public GameObject actionBtnBackward;
    public GameObject actionBtnLeft;
    public GameObject actionBtnRight;

    public TMP_Text repetitionText;
    public TMP_Text timerText;
    public TMP_Text missionText;

    public Transform map;
    public GameObject mapSquare;

    public Transform mapElements;
    public GameObject mapElementSquare;

    public Transform mapExtraBg;
    public GameObject mapExtraPrefab;

    public Transform controlBg;
    public GameObject controlBgSquare;

    public Transform controlActions;
    public Transform dragBox;
    public Transform bot;
    public Transform canvas;
    public Transform settings;
    public Transform settingsZone;

    /// <summary>
    /// Upper bound of the repeat counter; ToggleRepetition wraps _repeat back to 1 once it passes
    /// this value.
    /// </summary>
    public int maxRepeat = 4;
    /// <summary>
    /// Cell width and gap in canvas pixels. One grid step is squareSize + spacing, which is 160
    /// with these defaults, and the drag snapping, the drag box size and each move distance all
    /// derive from that step.
    /// </summary>
    public int squareSize = 148;
    public int spacing = 12;
    /// <summary>
    /// Number of highlight squares created under controlBg; during a run only actions whose queue
    /// position is below this count get highlighted.
    /// </summary>
    public int actionsCount = 7;

    private int _mapRows;
    private int _mapCols;

    /// <summary>
    /// Start cell from the level data; it never changes, and IsSuccess adds the drag box
    /// displacement to it to account for a dragged robot.
    /// </summary>
    private int _botRow;
    private int _botCol;

    private int _endRow;
    private int _endCol;
    /// <summary>
    /// Drag box position as set in Start, kept so IsSuccess can measure how far the player dragged
    /// the robot from its start cell.
    /// </summary>
    private Vector3 _dragBoxStart;

    private List<Action> _actions;

    /// <summary>
    /// True while PerformActionsCoroutine runs; PerformActions and every queue or repeat editing
    /// method return early while it is set.
    /// </summary>
    private bool _inAction;
    /// <summary>
    /// How many times the full action list is played, cycling from 1 up to maxRepeat.
    /// </summary>
    private int _repeat = 1;

    private readonly Color _color = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// Tint of the highlight square for the action currently running; _color restores the square
    /// afterwards.
    /// </summary>
    private readonly Color _activeColor = new Color(0.5f, 0.75f, 0.5f, 1f);


    private List<GameObject> _controlBgList;
    /// <summary>
    /// Position of the running action in the queue, reset to 0 at the start of each repetition so
    /// the same highlight squares light up again.
    /// </summary>
    private int _controlBgIndex;

    //Add All Map Square Images 
    private Dictionary<string, Sprite> _imageDictionary;

    //Add Setting Images
    private Dictionary<string, Sprite> _settingsImageDictionary;
    private Sprite[] _settingsSprites;
    private Image _imageComponentButton;
    private Image _imageComponentSound;
    private Image _imageComponentGhost;
    private Image _imageComponentTurbo;

    /// <summary>
    /// Cleared only when a run succeeds, which freezes both the timer display and the time added to
    /// the mission total.
    /// </summary>
    private bool _isTimer = true;
    private float _levelTimer = 0;

    /* PHANTOM */
    private GameObject _phantomObject;
    private Image _phantomImage;

    //SETTINGS
    private bool _isSound;
    private bool _isPhantom;
    private bool _isTurbo;

    void Start()
    {
        // Settings are read first so the phantom and turbo flags are ready for Update and for the
        // first run.
        _isSound = GameManager.Instance.GetSetting("sound");
        _isPhantom = GameManager.Instance.GetSetting("phantom");
        _isTurbo = GameManager.Instance.GetSetting("turbo");

        //Setting Sprites
        _settingsImageDictionary = new Dictionary<string, Sprite>();
        // Sprites are keyed by asset name; TryAdd keeps the first sprite when two share a name.
        _settingsSprites = Resources.LoadAll<Sprite>("Buttons/Side");
        foreach (Sprite thisSprite in _settingsSprites)
        {
            _settingsImageDictionary.TryAdd(thisSprite.name, thisSprite);
        }

        //Setting Sprites Components
        _imageComponentButton = settings.transform.Find("Cap").GetComponent<Image>();
        _imageComponentSound = settingsZone.transform.Find("Sound").transform.Find("Cap").GetComponent<Image>();
        _imageComponentGhost = settingsZone.transform.Find("Ghost").transform.Find("Cap").GetComponent<Image>();
        _imageComponentTurbo = settingsZone.transform.Find("Turbo").transform.Find("Cap").GetComponent<Image>();

         // PHANTOM
        _phantomObject = Instantiate(bot.gameObject,  new Vector3(0, 0, 0), Quaternion.identity, dragBox);
        _phantomObject.transform.localPosition = new Vector3(0, 0, 0);
        _phantomImage = _phantomObject.GetComponent<Image>();
        _phantomImage.color = new Color(1f, 1f, 1f, 0f);

        //Mission Data
        Mission missionData = GameManager.Instance.currentMissionData;
        int levelIndex = GameManager.Instance.currentMissionLevelIndex;

        // With no mission the scene goes back before any level data is read; the phantom created
        // above already exists at that point.
        if (missionData.MissionId == null)
        {
            Debug.LogError("Current Mission Data is null");
            GameManager.Instance.PreviousScene(1);
            return;
        }

        _mapRows = missionData.LevelsList[levelIndex].MapRows;
        _mapCols = missionData.LevelsList[levelIndex].MapCols;

        _botRow = missionData.LevelsList[levelIndex].StartRow;
        _botCol = missionData.LevelsList[levelIndex].StartCol;

        _endRow = missionData.LevelsList[levelIndex].EndRow;
        _endCol = missionData.LevelsList[levelIndex].EndCol;

        _actions = new List<Action>();
        _controlBgList = new List<GameObject>();

        _imageDictionary = new Dictionary<string, Sprite>();
        foreach (Sprite thisSprite in Resources.LoadAll<Sprite>("Maps"))
        {
            _imageDictionary.TryAdd(thisSprite.name, thisSprite);
        }

        // Dragging works only if the level allows it, and the snap interval equals one grid step
        // so a dropped robot lands on whole cells.
        dragBox.GetComponent<LeanDrag>().interactable = missionData.LevelsList[levelIndex].DragRobot;
        var dragBoxLeanSnap = dragBox.GetComponent<LeanSnap>();
        dragBoxLeanSnap.HorizontalIntervalPixel = squareSize + spacing;
        dragBoxLeanSnap.VerticalIntervalPixel = squareSize + spacing;
        var dragBoxRectTransform = dragBox.GetComponent<RectTransform>();
        dragBoxRectTransform.sizeDelta = new Vector2(squareSize + spacing, squareSize + spacing);

        // Places the drag box on the start cell relative to the grid center, using integer math.
        // With 5 columns, squareSize 148 and spacing 12 the width is 148*5 + 12*6 = 812, so column
        // 0 gives (812 - 148) / -2 = -332 and column 2 gives -332 + 2*160 = -12. The y axis uses
        // the same formula with the sign flipped because rows count downward.
        dragBox.localPosition = new Vector3(
            (squareSize * _mapCols + spacing * (_mapCols + 1) - squareSize) / -2 + _botCol * (squareSize + spacing),
            (squareSize * _mapRows + spacing * (_mapRows + 1) - squareSize) / 2 - _botRow * (squareSize + spacing), 0f);
        _dragBoxStart = dragBox.localPosition;

        // With an even number of columns the grid center falls on a gap between cells, not on a
        // cell center, so the snap points are shifted by half a step; rows are handled the same
        // way below.
        if (_mapCols % 2 == 0)
        {
            dragBox.GetComponent<LeanSnap>().HorizontalOffset = (squareSize + spacing) / 2;
        }

        if (_mapRows % 2 == 0)
        {
            dragBox.GetComponent<LeanSnap>().VerticalOffset = (squareSize + spacing) / 2;
        }

        Color mapColor = missionData.LevelsList[levelIndex].MapColor;
        Debug.Log("Map Color: " + mapColor);

        map.GetComponent<Image>().color = missionData.LevelsList[levelIndex].MapColor;

        // Sizes the element layer's parent to the whole grid, counting cells plus a gap at each
        // edge and between neighbours; for example, 5 columns give 812 pixels.
        mapElements.parent.GetComponent<RectTransform>().sizeDelta =
            new Vector2(squareSize * _mapCols + spacing * (_mapCols + 1),
                squareSize * _mapRows + spacing * (_mapRows + 1));
        // One highlight square per action slot; these are the squares the run tints.
        for (int i = 0; i < actionsCount; i++)
        {
            GameObject controlBgColor = Instantiate(controlBgSquare, controlBg);
            _controlBgList.Add(controlBgColor);
        }

        // Shows the level name with the Desc entry at index 2, so the level data needs at least
        // three description entries.
        missionText.SetText("Mission " + missionData.LevelsList[levelIndex].LevelName + " :\n \n" +
                            missionData.LevelsList[levelIndex].Desc[2]);

        List<string> levelMapElements = missionData.LevelsList[levelIndex].MapElements;
        List<string> levelMapSquares = missionData.LevelsList[levelIndex].MapSquares;
        GridLayoutGroup mapGridLayoutGroup = map.GetComponent<GridLayoutGroup>();
        GridLayoutGroup mapElementsGridLayoutGroup = mapElements.GetComponent<GridLayoutGroup>();

        // Both grid layouts get the same column count, cell size and spacing, so each element cell
        // lines up with its map cell.
        mapGridLayoutGroup.constraintCount = _mapCols;
        mapGridLayoutGroup.cellSize = new Vector2(squareSize, squareSize);
        mapGridLayoutGroup.spacing = new Vector2(spacing, spacing);

        mapElementsGridLayoutGroup.constraintCount = _mapCols;
        mapElementsGridLayoutGroup.cellSize = new Vector2(squareSize, squareSize);
        mapElementsGridLayoutGroup.spacing = new Vector2(spacing, spacing);

        // Row-major index of the start cell; with 5 columns, row 1 and column 2 give index 7.
        int botIndex = _botRow * _mapCols + _botCol;
        // Builds one map cell and one element cell for each MapSquares entry; MapElements is read
        // with the same index, so it needs at least as many entries.
        for (int index = 0; index < levelMapSquares.Count; index++)
        {
            GameObject newMapSquare = Instantiate(mapSquare, map);

            // Set Map Squares Background Sprite
            if (!string.IsNullOrEmpty(levelMapSquares[index]) &&
                _imageDictionary.TryGetValue(levelMapSquares[index], out Sprite mapSquareSprite))
            {
                Image imageComponent = newMapSquare.GetComponent<Image>();
                if (imageComponent != null)
                {
                    imageComponent.sprite = mapSquareSprite;
                }
            }

            GameObject newMapElementSquare = Instantiate(mapElementSquare, mapElements);
            //Set Map Element Square
            if (botIndex == index)
            {
                newMapElementSquare.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            }
            else
            {
                // Set Map Elements Sprite
                if (!string.IsNullOrEmpty(levelMapElements[index]) &&
                    _imageDictionary.TryGetValue(levelMapElements[index], out Sprite mapElementSquareSprite))
                {
                    Image imageComponent = newMapElementSquare.GetComponent<Image>();
                    if (imageComponent != null)
                    {
                        imageComponent.sprite = mapElementSquareSprite;
                    }
                }
                else
                {
                    // Empty names and names without a matching sprite are hidden by setting alpha
                    // to 0.
                    newMapElementSquare.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
                }
            }
        }

        // Both calls rely on the level data above: ResetRobot reads the start direction, and
        // ResetPhantom copies the pose ResetRobot just set.
        ResetRobot();  
        ResetPhantom();  // PHANTOM

        // Add extra element
        string mapExtra = missionData.LevelsList[levelIndex].MapExtra;
        // The extra element is optional; without a name or a matching sprite, Start ends here.
        if (string.IsNullOrEmpty(mapExtra) || !_imageDictionary.TryGetValue(mapExtra, out Sprite mapExtraSprite))
            return;

        GameObject newMapExtraSquare = Instantiate(mapExtraPrefab, new Vector3(0, 0, 0),
            Quaternion.identity, mapExtraBg);
        // Set Map Extra Sprite
        Image mapExtraImageComponent = newMapExtraSquare.GetComponent<Image>();
        if (mapExtraImageComponent != null)
        {
            mapExtraImageComponent.sprite = mapExtraSprite;
        }

        // Instantiate took a world-space position, so the local position is set afterwards to
        // center the image on mapExtraBg.
        newMapExtraSquare.transform.localPosition = new Vector3(0, 0, 0);
    }



    /* TIME */
    void Update()
    {
        // PHANTOM
        _phantomImage.color = _isPhantom ? new Color(1f, 1f, 1f, 0.5f) : new Color(1f, 1f, 1f, 0f);

        // TIME
        if (!_isTimer) return;
        // Adds real frame time for as long as the level is unsolved.
        _levelTimer += Time.deltaTime;
        string timeString;

        // Splits the seconds into parts and drops leading zero units: 3725 s shows 01:02:05, 75 s
        // shows 01:15 and 9 s shows 09.
        int hours = Mathf.FloorToInt(_levelTimer / 3600);
        int minutes = Mathf.FloorToInt((_levelTimer % 3600) / 60);
        int seconds = Mathf.FloorToInt(_levelTimer % 60);

        if (hours > 0)
        {
            timeString = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
        }
        else if (minutes > 0)
        {
            timeString = string.Format("{0:00}:{1:00}", minutes, seconds);
        }
        else
        {
            timeString = string.Format("{0:00}", seconds);
        }

        timerText.SetText(timeString);
    }

    /// <summary>
    /// Rebuilds the action strip from scratch: it destroys every icon, then instantiates one prefab
    /// per queued action in queue order, so the strip mirrors _actions. Destroy takes effect at the
    /// end of the frame, after the new icons are added.
    /// </summary>
    private void UpdateActionListUI()
    {
        //Delete all Actions sprite
        foreach (Transform child in controlActions)
        {
            Destroy(child.gameObject);
        }

        //Add action Sprites
        foreach (Action action in _actions)
        {
            GameObject prefabToInstantiate;

            switch (action)
            {
                case Action.Forward:
                    prefabToInstantiate = actionBtnForward;
                    break;
                case Action.Backward:
                    prefabToInstantiate = actionBtnBackward;
                    break;
                case Action.Left:
                    prefabToInstantiate = actionBtnLeft;
                    break;
                case Action.Right:
                    prefabToInstantiate = actionBtnRight;
                    break;
                // Actions without an icon prefab are left out of the strip.
                default:
                    continue;
            }

            Instantiate(prefabToInstantiate, controlActions);
            
        }
        // PHANTOM UPDATE POSITION
        MovePhantom();
    }


    /* SETTINGS */
    public void UpdateSettingsUI()
    {
        // Sprite names follow the current flags. The icons are set in the order sound, ghost,
        // turbo, and a missing sprite ends the method, leaving the icons after it as they were.
        string newSpriteNameSound = _isSound ? "SoundOn" : "SoundOff";
        string newSpriteNameGhost = _isPhantom ? "GhostOn" : "GhostOff";
        string newSpriteNameTurbo = _isTurbo ? "TurboOn" : "TurboOff";

        if (string.IsNullOrEmpty(newSpriteNameSound) ||
            !_settingsImageDictionary.TryGetValue(newSpriteNameSound, out Sprite newSpriteSound))
            return;

        if (_imageComponentSound != null)
        {
            _imageComponentSound.sprite = newSpriteSound;
        }

        if (string.IsNullOrEmpty(newSpriteNameGhost) ||
            !_settingsImageDictionary.TryGetValue(newSpriteNameGhost, out Sprite newSpriteGhost))
            return;

        if (_imageComponentGhost != null)
        {
            _imageComponentGhost.sprite = newSpriteGhost;
        }

        if (string.IsNullOrEmpty(newSpriteNameTurbo) ||
            !_settingsImageDictionary.TryGetValue(newSpriteNameTurbo, out Sprite newSpriteTurbo))
            return;

        if (_imageComponentTurbo != null)
        {
            _imageComponentTurbo.sprite = newSpriteTurbo;
        }
    }

    public void UpdateSettingsButtonUI(bool isOpen)
    {
        // An open menu shows the MenuClosed sprite and a closed menu shows MenuOpen.
        string newSpriteNameSettingButton = isOpen ? "MenuClosed" : "MenuOpen";
        if (!string.IsNullOrEmpty(newSpriteNameSettingButton) &&
            _settingsImageDictionary.TryGetValue(newSpriteNameSettingButton, out Sprite newSpriteSettingButton))
        {
            if (_imageComponentButton != null)
            {
                _imageComponentButton.sprite = newSpriteSettingButton;
            }
        }
    }

     /* START RUNNING THE ACTIONS */
    public void PerformActions()
    {
        // Only one run at a time; a press during a run is ignored.
        if (_inAction)
            return;

        StartCoroutine(PerformActionsCoroutine());
    }



    /* RUNNING THE ACTIONS */
    IEnumerator PerformActionsCoroutine() 
    {
        // Set before the first pause, so queue edits and new runs stay blocked for the whole run.
        _inAction = true;

        if (!_isTurbo)
        {
            yield return new WaitForSeconds(.5f);
        }

        // Translate moves in world units, so one grid step is multiplied by the canvas scale to
        // get the world distance.
        float scaleX = canvas.localScale.x; 

        float distance = (squareSize + spacing) * scaleX; // Calculate the destination distance

        // Plays the whole queue _repeat times; with an empty queue the loops do nothing and the
        // success check runs at once.
        for (var i = 0; i < _repeat; i++)
        {
            _controlBgIndex = 0;
            foreach (Action action in _actions)
            {
                AudioManager.Instance.PlaySound("BotSFX");

                // Speed in world units per second. The turbo flag is read again for each action,
                // so toggling turbo mid-run changes the later steps.
                float speedFactor = _isTurbo ? 3f * distance : distance;

                // Only the first actionsCount actions have a highlight square; later ones run
                // without one.
                if ((0 <= _controlBgIndex) && (_controlBgList.Count > _controlBgIndex))
                {
                    _controlBgList[_controlBgIndex].GetComponent<Image>().color = _activeColor;
                }

                // Translate moves along the bot's own axes, so up is its facing direction for
                // Forward and down is the reverse for Backward.
                Vector3 direction = action == Action.Forward ? Vector2.up : Vector2.down;
                Vector3 forwardMove;

                if (action == Action.Forward || action == Action.Backward)
                {
                    Quaternion q = bot.rotation;
                    float rotation = q.eulerAngles.z * Mathf.Deg2Rad;
                    // Facing direction as a position offset: a z rotation of 0 gives (0, 1), 90
                    // gives (-1, 0) and -90 gives (1, 0). It only sets the final snapped position.
                    forwardMove = new Vector3(-Mathf.Sin(rotation), Mathf.Cos(rotation), 0);

                    if (action == Action.Backward)
                    {
                        forwardMove *= -1;
                    }
                }
                else // Action.Left or Action.Right
                {
                    forwardMove = Vector3.zero;
                }

                Vector3 target = bot.localPosition;
                float startTime = Time.time;

                // Capture the initial and target rotations
                Quaternion startRotation = bot.rotation;
                Quaternion targetRotation;

                // Left adds 90 degrees about z to the current rotation; the other branch subtracts
                // 90.
                if (action == Action.Left)
                {
                    targetRotation = startRotation * Quaternion.Euler(0, 0, 90);
                }
                else // Action.Right
                {
                    targetRotation = startRotation * Quaternion.Euler(0, 0, -90);
                }

                // SET THE LENGTH OF THE ACTIONS
                float duration;
                switch(action)
                {
                    case Action.Forward:
                    case Action.Backward:

                        // A move lasts distance / speedFactor seconds, which is 1 second normally
                        // and 1/3 second in turbo, whatever the canvas scale.
                        duration = distance / speedFactor;

                        // Exact end position one grid step along forwardMove, applied after the
                        // animation so frame timing errors do not add up.
                        target += forwardMove * (squareSize + spacing); // Adjust destination
                        break;
                    case Action.Left:
                    case Action.Right:

                        duration = _isTurbo ? 0.2f : 1f;
                        break;
                    default:
                        continue;
                }
                
                // MOVE THE ROBOT
                while (Time.time < startTime + duration)
                {
                    float t = (Time.time - startTime) / duration;

                    switch(action)
                    {
                        case Action.Left:
                        case Action.Right:
                            bot.rotation = Quaternion.Lerp(startRotation, targetRotation, t);
                            break;
                        case Action.Forward:
                        case Action.Backward:
                            bot.Translate((direction * (speedFactor * Time.deltaTime)));
                            break;
                        default:
                            break;
                    }
                    

                    yield return null;

                }

                // Snaps to the exact end pose, since the last frame rarely lands exactly on it.
                switch(action)
                {
                    case Action.Left:
                    case Action.Right:
                        bot.rotation = targetRotation;
                        break;
                    default:
                        bot.localPosition = target;
                        break;
                }
                              
                AudioManager.Instance.StopSound("BotSFX");

                // Outside turbo each action is followed by a one second pause while its highlight
                // is still shown.
                if (!_isTurbo)
                {
                    yield return new WaitForSeconds(1f);
                }
                
                if ((0 <= _controlBgIndex) && (_controlBgList.Count > _controlBgIndex))
                {
                    _controlBgList[_controlBgIndex].GetComponent<Image>().color = _color;
                }

                _controlBgIndex++;
            }
        }

        // On success the timer stops and its whole seconds join the mission total. On failure the
        // robot returns to its start position and direction, but the drag box stays where it was
        // dragged.
        if (IsSuccess())
        {
            _isTimer = false;
            // The cast truncates, so 12.9 seconds adds 12.
            GameManager.Instance.currentMissionTotalTime += (int)_levelTimer;
            if (successPopup.GetComponent<LeanWindow>() is LeanWindow successWindow)
                successWindow.On = true;

            AudioManager.Instance.PlaySound("WinSFX");
            PostMissionData();
        }
        else
        {
            if (failurePopup.GetComponent<LeanWindow>() is LeanWindow failureWindow)
                failureWindow.On = true;

            AudioManager.Instance.PlaySound("LoseSFX");
            ResetRobot();
        
        }

        // Cleared last, so editing is possible again only after the popup has opened.
        _inAction = false;
    }

    private void PostMissionData()
    {
        // On the last level the accumulated total time is stored under the mission id; earlier
        // levels only open the popup.
        if (GameManager.Instance.currentMissionLevelIndex >= GameManager.Instance.currentMissionData.LevelsList.Count - 1)
        {
            TempStorage.Set(GameManager.Instance.currentMissionData.MissionId,
                GameManager.Instance.currentMissionTotalTime);

            if (successPopup.GetComponent<LeanWindow>() is LeanWindow successWindow)
                successWindow.On = true;
        }
        else
        {
            if (successPopup.GetComponent<LeanWindow>() is LeanWindow successWindowSimple)
                successWindowSimple.On = true;
        }
        LoadingScript.StopLoading();
    }

    private void MovePhantom()
    {
    }

    public void AddAction(Action thisAction)
    {
        if (_inAction) return;

        _actions.Add(thisAction);
        UpdateActionListUI();
    }

    /// <summary>
    /// Drops the last queued action and resets the robot's position and direction; with a run in
    /// progress or an empty queue nothing changes.
    /// </summary>
    public void RemoveAction()
    {
        if (_inAction || _actions.Count == 0) return;

        _actions.RemoveAt(_actions.Count - 1);
        ResetRobot();
        UpdateActionListUI();
    }

    /// <summary>
    /// Empties the queue and resets the robot; with a run in progress or an empty queue nothing
    /// changes.
    /// </summary>
    public void ClearActions()
    {
        if (_inAction || _actions.Count == 0) return;

        _actions.Clear();
        ResetRobot();
        UpdateActionListUI();
    }

    /// <summary>
    /// Cycles the repeat count: with maxRepeat 4 the values go 1, 2, 3, 4, 1.
    /// </summary>
    public void ToggleRepetition()
    {
        if (_inAction) return;

        _repeat++;

        if (_repeat > maxRepeat)
        {
            _repeat = 1;
        }

        repetitionText.SetText(_repeat.ToString());

        // PHANTOM UPDATE POSITION
        MovePhantom();
    }

    /// <summary>
    /// Compares the robot's displacement with the offset to the end cell, at 160 pixels per cell
    /// with rows growing downward, allowing 50 pixels on each axis. For an end cell one row below
    /// and two columns right, x must be within 50 of 320 and y within 50 of -160.
    /// </summary>
    bool IsSuccess()
    {
        int offsetY = _endRow - _botRow;
        int offsetX = _endCol - _botCol;
        // A robot dragged to another cell before the run starts from that cell.
        Vector3 currentBotPos = bot.localPosition + dragBox.localPosition - _dragBoxStart;

        return (Mathf.Abs(currentBotPos.x - offsetX * 160) <= 50f) &&
               (Mathf.Abs(currentBotPos.y - offsetY * -160) <= 50f);
    }

    void ResetRobot()
    {
        // The start cell is the drag box origin. Only the z rotation comes from StartDir, x and y
        // are kept, and Top or any unlisted value gives 0 degrees.
        bot.localPosition = new Vector3(0, 0, 0);

        Direction startDir = GameManager.Instance.currentMissionData
            .LevelsList[GameManager.Instance.currentMissionLevelIndex].StartDir;
        Vector3 currentEuler = bot.localRotation.eulerAngles;

        switch (startDir)
        {
            case Direction.Left:
                bot.localRotation = Quaternion.Euler(currentEuler.x, currentEuler.y, 90f);
                break;
            case Direction.Right:
                bot.localRotation = Quaternion.Euler(currentEuler.x, currentEuler.y, -90f);
                break;
            case Direction.Bottom:
                bot.localRotation = Quaternion.Euler(currentEuler.x, currentEuler.y, 180f);
                break;
            default: // Direction.Top
                bot.localRotation = Quaternion.Euler(currentEuler.x, currentEuler.y, 0f);
                break;
        }
    }

    private void ResetPhantom()
    {
        // Copies the bot's local position and rotation onto the phantom.
        _phantomObject.transform.localPosition = bot.localPosition;
        _phantomObject.transform.localRotation = bot.localRotation;
    }

    /* SETTINGS TOGGLE */
    public void ToggleSound()
    {
        // Each toggle flips its flag, stores it through GameManager and refreshes the three
        // setting icons.
        _isSound = !_isSound;
        GameManager.Instance.SetSetting("sound", _isSound);
        UpdateSettingsUI();
    }

    public void ToggleTurbo()
    {
        // A running program picks up the new value at its next action, because the coroutine reads
        // the flag per action.
        _isTurbo = !_isTurbo;
        GameManager.Instance.SetSetting("turbo", _isTurbo);
        UpdateSettingsUI();
    }

    public void TogglePhantom()
    {
        // Update applies the matching phantom alpha on the next frame.
        _isPhantom = !_isPhantom;
        GameManager.Instance.SetSetting("phantom", _isPhantom);
        UpdateSettingsUI();
    }

    public void NextMission()
    {
        // After the last level the scene goes back. Otherwise the next index is stored and the
        // offline scene reloads, so Start builds that level; currentMissionTotalTime is kept, so
        // times add up across the mission.
        if (GameManager.Instance.currentMissionLevelIndex >= GameManager.Instance.currentMissionData.LevelsList.Count - 1)
        {
            GameManager.Instance.PreviousScene(1);
        }
        else
        {
            GameManager.Instance.currentMissionLevelIndex += 1;
            SceneManager.LoadScene("PxBotJrGameOfflineScene");
        }
    }
}
}
