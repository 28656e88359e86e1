/*
 * Runs one level of a grid-based robot programming puzzle on a Unity UI canvas. Start reads the
 * current level from GameManager, builds the map, element and control-slot grids, and places the
 * robot, its drag box and a translucent phantom copy. The player queues Forward, Backward, Left
 * and Right actions and a repeat count through the public methods. PerformActions then plays the
 * queue as a coroutine that moves the robot cell by cell and ends in a success or failure popup.
 * The _inAction flag blocks queue edits and new runs while a run is playing, and Update drives the
 * level timer until a success stops it.
 */
using System.Collections;
using System.Collections.Generic;
using Challenges.Scripts;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Bot
{
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// Upper bound for the repeat counter that ToggleRepetition cycles through.
        /// </summary>
        public int maxRepeat = 4;
        /// <summary>
        /// Cell size and gap, in UI pixels, shared by the grid layouts, drag snapping, the drag box
        /// size and the step length, so one cell-to-cell step is squareSize + spacing (160 with
        /// these defaults).
        /// </summary>
        public int squareSize = 148;
        public int spacing = 12;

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
        /// Number of highlight slots built under controlBg; a run highlights only actions whose
        /// index is below this count.
        /// </summary>
        public int actionsCount;
        
        private int _mapRows;
        private int _mapCols;
        private int _botRow;
        private int _botCol;
        private int _endRow;
        private int _endCol;
        /// <summary>
        /// Drag box position at level start; IsSuccess subtracts it to learn how far the player
        /// dragged the robot.
        /// </summary>
        private Vector3 _dragBoxStart;
        /// <summary>
        /// How many times the whole action list plays per run; kept between 1 and maxRepeat.
        /// </summary>
        private int _repeat = 1;
        private List<Action> _actions;
        /// <summary>
        /// True while the run coroutine is playing; every editing method and PerformActions return
        /// early while it is set.
        /// </summary>
        private bool _inAction;
        private readonly Color _color = new Color(1f, 1f, 1f, 1f);
        private readonly Color _activeColor = new Color(0.5f, 0.75f, 0.5f, 1f);
        /// <summary>
        /// Cleared only on success, which freezes the shown time and the value added to the mission
        /// total.
        /// </summary>
        private bool _isTimer = true;
        private List<GameObject> _controlBgList;
        private int _controlBgIndex;
        /// <summary>
        /// Map sprites keyed by sprite name; TryAdd keeps the first sprite when two share a name.
        /// </summary>
        private Dictionary<string, Sprite> _imageDictionary;
        private Dictionary<string, Sprite> _settingsImageDictionary;
        
        private Sprite[] _settingsSprites;
        private Image _imageComponentButton;
        private Image _imageComponentSound;
        private Image _imageComponentGhost;
        private Image _imageComponentTurbo;
        private float _levelTimer;
        
        private GameObject _phantomObject;
        private Image _phantomImage;
        private bool _isSound;
        private bool _isPhantom;
        private bool _isTurbo;

        private void Start()
        {
            // Load settings
            
            _isSound = GameManager.Instance.GetSetting("sound");
            // Settings are read once here; the Toggle methods later flip and store them again.
            _isPhantom = GameManager.Instance.GetSetting("phantom");
            _isTurbo = GameManager.Instance.GetSetting("turbo");
            
            _settingsImageDictionary = new Dictionary<string, Sprite>();
            
            _settingsSprites = Resources.LoadAll<Sprite>("Buttons/Side");
            
            foreach (var sprite in _settingsSprites)
            {
                _settingsImageDictionary.TryAdd(sprite.name, sprite);
            }
            
            // Assumes the settings button has a child named "Cap" with an Image; Find returns null
            // otherwise and GetComponent would fail.
            _imageComponentButton = settings.transform.Find("Cap").GetComponent<Image>();
            
            _imageComponentSound = settingsZone.transform.Find("Sound").transform.Find("Cap").GetComponent<Image>();
            _imageComponentGhost = settingsZone.transform.Find("Ghost").transform.Find("Cap").GetComponent<Image>();
            _imageComponentTurbo = settingsZone.transform.Find("Turbo").transform.Find("Cap").GetComponent<Image>();
            

            // The phantom is a copy of the bot made under the drag box, so it follows drags with
            // the robot; it starts fully transparent and Update sets its alpha each frame.
            _phantomObject = Instantiate(bot.gameObject, new Vector3(0, 0, 0), Quaternion.identity, dragBox);
            _phantomObject.transform.localPosition = new Vector3(0, 0, 0);
            _phantomImage = _phantomObject.GetComponent<Image>();
            _phantomImage.color = new Color(1, 1, 1, 0);
            
            var missionData = GameManager.Instance.currentMissionData;
            var levelIndex = GameManager.Instance.currentMissionLevelIndex;
            // 加载GameManager中保存的全局数据
            if (missionData.MissionId == null)
            {
                // Returns before the level fields and lists are built, after sending the player
                // back a scene.
                Debug.LogError("Current Mission Data is null");
                GameManager.Instance.PreviousScene(1);
                return;
            }
            
            // All level data comes from LevelsList at the stored index, so the index must be valid
            // for this mission.
            _mapRows = missionData.LevelsList[levelIndex].MapRows;
            _mapCols = missionData.LevelsList[levelIndex].MapCols;
            _botRow = missionData.LevelsList[levelIndex].StartRow;
            _botCol = missionData.LevelsList[levelIndex].StartCol;
            _endRow = missionData.LevelsList[levelIndex].EndRow;
            _endCol = missionData.LevelsList[levelIndex].EndCol;
            
            _actions = new List<Action>();
            _controlBgList = new List<GameObject>();
            _imageDictionary = new Dictionary<string, Sprite>();
            
            var sprites = Resources.LoadAll<Sprite>("Maps");
            foreach (var sprite in sprites)
            {
                _imageDictionary.TryAdd(sprite.name, sprite);
            }
            
            // 设置机器人是否可拖拽
            dragBox.GetComponent<LeanDrag>().interactable = missionData.LevelsList[levelIndex].DragRobot;
            
            // 设置拖拽盒子的大小和位置
            dragBox.GetComponent<LeanSnap>().HorizontalIntervalPixel = squareSize + spacing;
            // Snapping in steps of one cell plus gap makes a dragged robot land on whole cells.
            dragBox.GetComponent<LeanSnap>().VerticalIntervalPixel = squareSize + spacing;
            dragBox.GetComponent<RectTransform>().sizeDelta = new Vector2(squareSize + spacing, squareSize + spacing);
            // Places the drag box on the start cell, measured from the map center, with integer
            // division. With 5 columns at the defaults the width is 148*5 + 12*6 = 812, so column
            // 0 gives x = (812 - 148) / -2 = -332 and each further column adds 160; rows work the
            // same way with y going down.
            dragBox.localPosition = new Vector3((squareSize * _mapCols + spacing * (_mapCols + 1) - squareSize) / -2 + _botCol * (squareSize + spacing), (squareSize * _mapRows + spacing * (_mapRows + 1) - squareSize) / 2 - _botRow * (squareSize + spacing), 0);
            // Saved after placement, so IsSuccess only counts what the player dragged after this
            // point.
            _dragBoxStart = dragBox.localPosition;
            
            // An even count puts the center of the map on a gap rather than on a cell, so the snap
            // grid is shifted by half a step (80 at the defaults).
            if (_mapCols % 2 == 0)
            {
                dragBox.GetComponent<LeanSnap>().HorizontalOffset = (squareSize + spacing) / 2;
            }
            if (_mapRows % 2 == 0)
            {
                dragBox.GetComponent<LeanSnap>().VerticalOffset = (squareSize + spacing) / 2;
            }
            
            var mapColor = missionData.LevelsList[levelIndex].MapColor;
            Debug.Log("Map Color: " + mapColor);
            map.GetComponent<Image>().color = missionData.LevelsList[levelIndex].MapColor;
            // Sizes the parent of the element grid to the whole board: every cell plus one gap on
            // each side of every cell.
            mapElements.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(squareSize * _mapCols + spacing * (_mapCols + 1), squareSize * _mapRows + spacing * (_mapRows + 1));

            // One background slot per action position; PerformActionsCoroutine tints the slot
            // matching the action being played.
            for (var i = 0; i < actionsCount; i++)
            {
                var controlBgSquareObj = Instantiate(controlBgSquare, controlBg);
                _controlBgList.Add(controlBgSquareObj);
            }
            
            // Desc must hold at least three entries, because index 2 is shown as the mission text.
            missionText.SetText("Mission " + missionData.LevelsList[levelIndex].LevelName + " :\n \n" + missionData.LevelsList[levelIndex].Desc[2]);

            // 生成地图
            var mapElementsList = missionData.LevelsList[levelIndex].MapElements;
            var levelMapSquares = missionData.LevelsList[levelIndex].MapSquares;

            var mapGridLayoutGroup = this.map.GetComponent<GridLayoutGroup>();
            var mapElementsGridLayoutGroup = mapElements.GetComponent<GridLayoutGroup>();

            // Both grids wrap after _mapCols cells, so list index i maps to row i / cols and
            // column i % cols.
            mapGridLayoutGroup.constraintCount = _mapCols;
            mapGridLayoutGroup.cellSize = new Vector2(squareSize, squareSize);
            mapGridLayoutGroup.spacing = new Vector2(spacing, spacing);
            
            mapElementsGridLayoutGroup.constraintCount = _mapCols;
            mapElementsGridLayoutGroup.cellSize = new Vector2(squareSize, squareSize);
            mapElementsGridLayoutGroup.spacing = new Vector2(spacing, spacing);
            
            // Flattened index of the start cell, using the same row-major order as the squares
            // lists.
            var botIndex = _botRow * _mapCols + _botCol;
            // mapElementsList is read with the same index, so it needs at least as many entries as
            // levelMapSquares.
            for (var i = 0; i < levelMapSquares.Count; i++)
            {
                // Spawn MapSquare Squares
                var newMapSquare = Instantiate(mapSquare, this.map);
                
                var thisMapSquare = levelMapSquares[i];
                // An empty name or one with no loaded sprite leaves the prefab's own look on the
                // map square.
                if (!string.IsNullOrEmpty(thisMapSquare) && _imageDictionary.TryGetValue(thisMapSquare, out var square))
                {
                    var image = newMapSquare.GetComponent<Image>();
                    if (image != null)
                    {
                        image.sprite = square;
                    }
                }

                // Spawn MapElements Squares
                var newMapElementSquare = Instantiate(mapElementSquare, mapElements);
                // The element under the start cell is made invisible so it doesn't cover the
                // robot.
                if (botIndex == i)
                {
                    newMapElementSquare.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                }
                else
                {
                    var thisMapElement = mapElementsList[i];
                    if (!string.IsNullOrEmpty(thisMapElement) && _imageDictionary.TryGetValue(thisMapElement, out var sprite))
                    {
                        var image = newMapElementSquare.GetComponent<Image>();
                        if (image != null)
                        {
                            image.sprite = sprite;
                        }
                    }
                    else
                    {
                        // An element without a usable sprite is made transparent, though it still
                        // takes its grid place.
                        newMapElementSquare.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                    }
                }
                
            }
            
            // Put the robot at its origin with the level's start heading first, then copy that
            // pose onto the phantom.
            ResetRobot();
            ResetPhantom();

            // The optional extra overlay is placed only when its sprite name is found among the
            // loaded map sprites.
            var mapExtra = missionData.LevelsList[levelIndex].MapExtra;
            if (!string.IsNullOrEmpty(mapExtra) && _imageDictionary.TryGetValue(mapExtra, out var mapExtraSprite))
            {
                var newMapExtraSquare = Instantiate(mapExtraPrefab, new Vector3(0,0,0), Quaternion.identity, this.mapExtraBg);
                var image = newMapExtraSquare.GetComponent<Image>();
                if (image != null)
                {
                    image.sprite = mapExtraSprite;
                }
                newMapExtraSquare.transform.localPosition = new Vector3(0,0,0);
            }
            
        }
        
        private void Update()
        {
            // Set every frame, so toggling the phantom takes effect on the next frame.
            _phantomImage.color = _isPhantom ? new Color(1, 1, 1, 0.5f) : new Color(1, 1, 1, 0);
            
            if (!_isTimer)
            {
                return;
            }

            // Counts up from zero; format examples: 3725 s gives hours 1, minutes 2, seconds 5,
            // shown as "01:02:05"; 75 s shows "01:15"; 9 s shows "09".
            _levelTimer += Time.deltaTime;
            string formattedTime;
            
            var hours = Mathf.FloorToInt(_levelTimer / 3600);
            var minutes = Mathf.FloorToInt((_levelTimer % 3600) / 60);
            var seconds = Mathf.FloorToInt(_levelTimer % 60);

            if (hours > 0)
            {
                formattedTime = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
            }
            else if (minutes > 0)
            {
                formattedTime = string.Format("{0:00}:{1:00}", minutes, seconds);
            }
            else
            {
                formattedTime = string.Format("{0:00}", seconds);
            }
            
            timerText.SetText(formattedTime);

        }

        /// <summary>
        /// Rebuilds the queue display from scratch after every change, so the shown buttons always
        /// match _actions in order.
        /// </summary>
        private void UpdateActionListUI()
        {
            // 清除实例化的 UI 元素
            foreach (Transform child in controlActions)
            {
                Destroy(child.gameObject);
            }
            
            // 从预制体动态创建 UI 元素
            foreach (var action in _actions)
            {
                GameObject actionBtn;
                switch (action)
                {
                    case Action.Forward:
                        actionBtn = actionBtnForward;
                        break;
                    case Action.Backward:
                        actionBtn = actionBtnBackward;
                        break;
                    case Action.Left:
                        actionBtn = actionBtnLeft;
                        break;
                    case Action.Right:
                        actionBtn = actionBtnRight;
                        break;
                    default:
                        // A value outside the four moves gets no button.
                        continue;
                }
                Instantiate(actionBtn, controlActions);
            }
            
            MovePhantom();
        }
        
        // UpdateSettingsUI
        public void UpdateSettingsUI()
        {
            // Turns the three settings into sprite names from the "Buttons/Side" set.
            var soundImageName = _isSound ? "SoundOn" : "SoundOff";
            var phantomImageName = _isPhantom ? "GhostOn" : "GhostOff";
            var turboImageName = _isTurbo ? "TurboOn" : "TurboOff";

            if (string.IsNullOrEmpty(soundImageName) || !_settingsImageDictionary.TryGetValue(soundImageName, out var soundSprite))
            {
                // Each missing sprite ends the method at that point, so icons later in the order
                // (ghost, then turbo) keep their old look.
                return;
            }
            
            if (_imageComponentSound != null)
            {
                _imageComponentSound.sprite = soundSprite;
            }
            
            if (string.IsNullOrEmpty(phantomImageName) || !_settingsImageDictionary.TryGetValue(phantomImageName, out var phantomSprite))
            {
                return;
            }
            
            if (_imageComponentGhost != null)
            {
                _imageComponentGhost.sprite = phantomSprite;
            }
            
            if (string.IsNullOrEmpty(turboImageName) || !_settingsImageDictionary.TryGetValue(turboImageName, out var turboSprite))
            {
                return;
            }
            
            if (_imageComponentTurbo != null)
            {
                _imageComponentTurbo.sprite = turboSprite;
            }
            
        }
        
        public void UpdateSettingsButtonUI(bool isOpen)
        {
            // An open menu shows the "MenuClosed" image and a closed one shows "MenuOpen".
            var imageName = isOpen ? "MenuClosed" : "MenuOpen";
            if (!string.IsNullOrEmpty(imageName) && _settingsImageDictionary.TryGetValue(imageName, out var sprite))
            {
                if (_imageComponentButton != null)
                {
                    _imageComponentButton.sprite = sprite;
                }
            }
        }
        
        public void PerformActions()
        {
            // Ignoring the call during a run keeps two coroutines from moving the robot at once.
            if (_inAction)
            {
                return;
            }

            StartCoroutine(PerformActionsCoroutine());
        }
        
        private IEnumerator PerformActionsCoroutine()
        {
            _inAction = true;
            
            // Wait
            if (!_isTurbo)
            {
                yield return new WaitForSeconds(0.5f);
            }
            
            // Translate moves in world units, so the step length of 160 UI pixels is scaled by the
            // canvas scale.
            var scale = canvas.localScale.x;
            var distance = (squareSize + spacing) * scale;
            
            for (var thisRepeat = 0; thisRepeat < _repeat; thisRepeat++)
            {
                // Slot highlighting restarts at the first slot on each repeat.
                _controlBgIndex = 0;
                foreach (var action in _actions)
                {
                    AudioManager.Instance.PlaySound("BotSFX");
                    
                    // Speed per second. Since duration below is distance / speedFactor, a move
                    // lasts 1 s normally and 1/3 s in turbo.
                    var speedFactor = _isTurbo ? 3 * distance : distance;
                    
                    if(0 <= _controlBgIndex && _controlBgList.Count > _controlBgIndex)
                    {
                        _controlBgList[_controlBgIndex].GetComponent<Image>().color = _activeColor;
                    }
                    
                    // Vector2.up for Forward and down for the rest; Translate works in the bot's
                    // own space, so this follows its current heading.
                    var direction = (Vector3)(action == Action.Forward ? Vector2.up : Vector2.down);
                    Vector3 distanceOfStep;
                    if (action == Action.Forward || action == Action.Backward)
                    {
                        var rotation = bot.rotation;
                        var angleRad = rotation.eulerAngles.z * Mathf.Deg2Rad;
                        // Unit step in the facing direction from the z angle: 0 degrees gives (0,
                        // 1), 90 gives (-1, 0), so Left turns face left on screen.
                        distanceOfStep = new Vector3(
                            -Mathf.Sin(angleRad),
                            Mathf.Cos(angleRad),
                            0f);
                        if (action == Action.Backward)
                        {
                            distanceOfStep = -distanceOfStep;
                        }
                    }
                    else
                    {
                        distanceOfStep = Vector3.zero;
                    }
                    
                    var target = bot.localPosition;
                    var startTime = Time.time;
                    var startRotation = bot.rotation;
                    // Left adds 90 degrees about z and any other action subtracts 90; the value is
                    // only used for Left and Right.
                    var targetRotation = (action == Action.Left) ? startRotation * Quaternion.Euler(0f, 0f, 90f) : startRotation * Quaternion.Euler(0f, 0f, -90f);
                    
                    float duration;

                    switch (action)
                    {
                        case Action.Left:
                        case Action.Right:
                        {
                            duration = _isTurbo ? 0.2f : 1.0f;
                            break;
                        }
                        case Action.Forward:
                        case Action.Backward:
                        {
                            duration = distance / speedFactor;
                            // The end position is worked out ahead of time, one cell along the
                            // heading, so the move can be snapped exactly once the animation ends.
                            target += distanceOfStep * (squareSize + spacing);
                            break;
                        }
                        default:
                            // Any other action is skipped, without sound stop, wait or slot
                            // advance.
                            continue;
                    }
                    
                    while (Time.time < startTime + duration)
                    {
                        // Fraction of the move elapsed, from 0 toward 1, used to blend the turn.
                        var t = (Time.time - startTime) / duration;

                        switch (action)
                        {
                            case Action.Left or Action.Right:
                                bot.rotation = Quaternion.Lerp(startRotation, targetRotation, t);
                                break;
                            case Action.Forward or Action.Backward:
                            {
                                bot.Translate(direction * (speedFactor * Time.deltaTime));
                                break;
                            }
                        }
                        
                        yield return null;
                    }

                    if (action == Action.Left || action == Action.Right)
                    {
                        // Frame timing rarely lands exactly on the end, so the pose is snapped to
                        // the exact target to keep errors from building up over steps.
                        bot.rotation = targetRotation;
                    }
                    else
                    {
                        bot.localPosition = target;
                    }
                    
                    AudioManager.Instance.StopSound("BotSFX");
                    
                    // Wait
                    if (!_isTurbo)
                    {
                        // Outside turbo each step is followed by a one-second pause before its
                        // slot highlight is cleared.
                        yield return new WaitForSeconds(1f);
                    }
                    
                    if(0 <= _controlBgIndex && _controlBgList.Count > _controlBgIndex)
                    {
                        _controlBgList[_controlBgIndex].GetComponent<Image>().color = _color;
                    }
                    
                    _controlBgIndex++;
                }
            }

            // Checked once, after all repeats; the robot's final cell alone decides the result.
            if (IsSuccess())
            {
                _isTimer = false;
                // The whole seconds spent on this level are added to the running total for the
                // mission.
                GameManager.Instance.currentMissionTotalTime += (int)_levelTimer;
                successPopup.GetComponent<LeanWindow>().On = true;
                AudioManager.Instance.PlaySound("WinSFX");
                
                PostMissionData();
            }
            else
            {
                failurePopup.GetComponent<LeanWindow>().On = true;
                AudioManager.Instance.PlaySound("LoseSFX");
                // On failure the robot goes back to its origin and heading, but the queue is kept
                // for editing.
                ResetRobot();
            }
            
            _inAction = false;
        }
        
        private void PostMissionData()
        {
            // On the last level of the mission the total time is stored under the mission id.
            if (GameManager.Instance.currentMissionLevelIndex >= GameManager.Instance.currentMissionData.LevelsList.Count - 1)
            {
                GameUtility.TempStorage.Set(GameManager.Instance.currentMissionData.MissionId, GameManager.Instance.currentMissionTotalTime);
                successPopup.GetComponent<LeanWindow>().On = true;
            }
            else
            {
                successPopup.GetComponent<LeanWindow>().On = true;
            }
            
            LoadingScript.StopLoading();
        }

        private void HandlePostMissionData(bool success)
        {
            if (!success)
            {
                Debug.LogError("Failed to post mission data");
            }
            
            successPopup.GetComponent<LeanWindow>().On = true;
        }

        private void MovePhantom()
        {
            
        }
        
        /// <summary>
        /// Queueing a move doesn't reset the robot, unlike removing or clearing.
        /// </summary>
        public void AddAction(Action thisAction)
        {
            if (_inAction)
            {
                return;
            }
            
            _actions.Add(thisAction);
            UpdateActionListUI();
        }

        public void RemoveAction()
        {
            if (_inAction)
            {
                return;
            }
            
            if (_actions.Count == 0)
            {
                return;
            }
            
            // Removes only the last queued action; after the removal the robot is put back at its
            // origin.
            _actions.RemoveAt(_actions.Count - 1);
            ResetRobot();
            UpdateActionListUI();
        }

        public void ClearActions()
        {
            if (_inAction)
            {
                return;
            }
            
            if (_actions.Count == 0)
            {
                return;
            }
            
            _actions.Clear();
            ResetRobot();
            UpdateActionListUI();
        }
        
        public void ToggleRepetition()
        {
            if (_inAction)
            {
                return;
            }

            // Cycles the repeat count; with maxRepeat 4 the values go 1, 2, 3, 4, 1.
            if (++_repeat > maxRepeat)
            {
                _repeat = 1;
            }
            repetitionText.SetText(_repeat.ToString());
            
            MovePhantom();
        }

        private bool IsSuccess()
        {
            // Rows grow downward on screen, which is why the row difference is compared against
            // -160 per row below.
            var desiredRowDifference = _endRow - _botRow;
            var desiredColDifference = _endCol - _botCol;
            // A robot dragged to another cell before the run starts from that cell.
            var position = bot.localPosition + dragBox.localPosition - _dragBoxStart;
            // Each cell is taken as 160 units, within 50 on each axis. Example: start (1,1), end
            // (1,3), no drag: x must be within 50 of 320 and y within 50 of 0.
            return Mathf.Abs(position.x - desiredColDifference * 160) <= 50 && Mathf.Abs(position.y - desiredRowDifference * -160) <= 50;
        }

        // 把位置归零，然后把朝向旋转到正确的方向
        private void ResetRobot()
        {
            // The origin is the robot's position relative to its parent, so the start cell comes
            // from the drag box and not from here.
            bot.localPosition = new Vector3(0, 0, 0);
            var dir = GameManager.Instance.currentMissionData.LevelsList[GameManager.Instance.currentMissionLevelIndex].StartDir;
            // Only z is replaced; the x and y rotation are kept.
            var eulerAngle = bot.localRotation.eulerAngles;
            switch (dir)
            {
                case Direction.Left:
                    bot.localRotation = Quaternion.Euler(eulerAngle.x, eulerAngle.y, 90);
                    break;
                case Direction.Right:
                    bot.localRotation = Quaternion.Euler(eulerAngle.x, eulerAngle.y, -90);
                    break;
                case Direction.Bottom:
                    bot.localRotation = Quaternion.Euler(eulerAngle.x, eulerAngle.y, 180);
                    break;
                case Direction.Top:
                // Top and any unlisted direction both face up (z = 0).
                default:
                    bot.localRotation = Quaternion.Euler(eulerAngle.x, eulerAngle.y, 0);
                    break;
            }
        }
        
        private void ResetPhantom()
        {
            // Lines the phantom up with the robot's current pose, both measured relative to their
            // parents.
            _phantomObject.transform.localPosition = bot.localPosition;
            _phantomObject.transform.localRotation = bot.localRotation;
        }

        public void ToggleSound()
        {
            _isSound = !_isSound;
            // Each toggle stores the new value through GameManager and then refreshes the three
            // settings icons.
            GameManager.Instance.SetSetting("sound", _isSound);
            UpdateSettingsUI();
        }
        
        public void ToggleTurbo()
        {
            // The coroutine reads this flag on every step, so a change during a run alters the
            // speed of the steps that remain.
            _isTurbo = !_isTurbo;
            GameManager.Instance.SetSetting("turbo", _isTurbo);
            UpdateSettingsUI();
        }
        
        public void TogglePhantom()
        {
            _isPhantom = !_isPhantom;
            GameManager.Instance.SetSetting("phantom", _isPhantom);
            UpdateSettingsUI();
        }

        public void NextMission()
        {
            // After the last level the player is sent back a scene and the index stays as it is.
            if (GameManager.Instance.currentMissionLevelIndex >= GameManager.Instance.currentMissionData.LevelsList.Count - 1)
            {
                GameManager.Instance.PreviousScene(1);
                return;
            }
            
            GameManager.Instance.currentMissionLevelIndex++;
            // Reloading the scene runs Start again, which reads the new level index.
            SceneManager.LoadScene("PxBotJrGameScene");
        }
    }
}
