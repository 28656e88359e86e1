/*
 * Plays a lesson video with a fill-image progress bar. Presses and drags on the bar seek, a button
 * or the space key plays and pauses, and the clip can switch between its SD and HD files. Every
 * start or seek goes through Loading, which records the current frame in _afterSkipTime and shows
 * the overlay. Update polls CheckBeforeStopLoading every frame. Once the frame moves off that
 * recorded value, StopLoading fits the video to the canvas, hides the overlay and resumes play.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class PxVideoManager : MonoBehaviour, IDragHandler, IPointerDownHandler
{
    public GameObject hdButton;
    public GameObject playPauseButton;
    public GameObject isPausedElement;
    public VideoPlayer player;
    public Transform player2;
    public Transform canvas;
    public Image progress;
    bool _isLoading;
    bool _isHd;
    /// <summary>
    /// Frame noted before a seek or a quality switch; after an HD swap, the newly prepared clip is
    /// moved back to this frame.
    /// </summary>
    long _afterSkipTime;

    int _hdStateParaHash, _hdCheckStateParaHash, _hdTextStateParaHash;
    Animator _hdAnimator, _hdCheckAnimator, _hdTextAnimator;

    // Start is called before the first frame update

    void Start()
    {
        Loading();

        _hdStateParaHash = Animator.StringToHash("HdBtnState");
        _hdCheckStateParaHash = Animator.StringToHash("HdCheckState");
        _hdTextStateParaHash = Animator.StringToHash("HdTextState");
        _hdAnimator = hdButton.GetComponent<Animator>();
        _hdCheckAnimator = hdButton.transform.Find("Check")
            .GetComponent<Animator>();
        _hdTextAnimator = hdButton.transform.Find("Text")
            .GetComponent<Animator>();
        _hdAnimator.SetBool(_hdStateParaHash, false);
        _hdCheckAnimator.SetBool(_hdCheckStateParaHash, false);
        _hdTextAnimator.SetBool(_hdTextStateParaHash, false);
    }

    // Update is called once per frame
    void Update()
    {
        CheckBeforeStopLoading();
        if (Input.GetKeyDown(KeyCode.Space))
        {
            TogglePlayPause();
        }
        if (player.frameCount > 0)
        {
            // The frameCount guard avoids dividing by zero before the clip is prepared; frame 150
            // of 600 fills a quarter of the bar.
            progress.fillAmount = player.frame / (float)player.frameCount;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // A drag only seeks; leaving the bar's rect while dragging does not toggle play and pause.
        if (RectTransformUtility.RectangleContainsScreenPoint(progress.rectTransform, eventData.position))
            TrySkip(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        TrySkip(eventData);
    }

    void SkipToPercent(float pct)
    {
        // Loading runs before the frame is set, so the old frame is the one recorded and the
        // overlay clears once the seek lands; 0.75 of 600 frames goes to frame 450.
        Loading();
        var frame = player.frameCount * pct;
        player.frame = (long)frame;
    }

    void TrySkip(PointerEventData eventData)
    {
        // The null camera treats the point as being on a screen-space overlay canvas; presses that
        // miss the bar's rect toggle play and pause instead of seeking.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            progress.rectTransform,
            eventData.position,
            null,
            out var localPoint) &&
            progress.rectTransform.rect.Contains(localPoint))
        {
            // With xMin -100 and xMax 100, a press at x 50 gives 0.75.
            var pct = Mathf.InverseLerp(
                    progress.rectTransform.rect.xMin,
                    progress.rectTransform.rect.xMax,
                    localPoint.x);
            SkipToPercent(pct);
        }
        else TogglePlayPause();
    }

    public void TogglePlayPause()
    {
        if (player == null)
            return;

        if (player.isPlaying)
        {
            player.Pause();
            playPauseButton.transform.GetChild(0).gameObject.SetActive(true);
            playPauseButton.transform.GetChild(1).gameObject.SetActive(false);
            isPausedElement.SetActive(true);
        }
        else
        {
            player.Play();
            playPauseButton.transform.GetChild(0).gameObject.SetActive(false);
            playPauseButton.transform.GetChild(1).gameObject.SetActive(true);
            isPausedElement.SetActive(false);
        }
    }

    public void ToggleHd()
    {
        _hdAnimator.SetBool(_hdStateParaHash, !_isHd);
        _hdCheckAnimator.SetBool(_hdCheckStateParaHash, !_isHd);
        _hdTextAnimator.SetBool(_hdTextStateParaHash, !_isHd);

        _isHd = !_isHd;
        string url = player.url;
        player.Pause();
        _afterSkipTime = player.frame;
        // The overlay is shown directly rather than through Loading, so _isLoading is not set, and
        // OnPrepareCompleted takes the overlay down.
        LoadingScript.Loading(_isHd ? "Chargement de la vidéo HD..." : "Chargement de la vidéo...", this);
        if (_isHd)
        {
            // If the URL already has the wanted suffix, nothing reloads and StopLoading resumes
            // the player that was just paused; a URL with neither suffix is prepared again
            // unchanged.
            if (url.Contains("_hd.mp4"))
            {
                StopLoading();
                return;
            }
            if (url.Contains("_sd.mp4"))
                player.url = url.Replace("_sd.mp4", "_hd.mp4");
        }
        else
        {
            if (url.Contains("_sd.mp4"))
            {
                StopLoading();
                return;
            }
            if (url.Contains("_hd.mp4"))
                player.url = url.Replace("_hd.mp4", "_sd.mp4");
        }
        // The handler unsubscribes itself, so each switch restores the frame only once.
        player.prepareCompleted += OnPrepareCompleted;
        player.Prepare();
    }

    void OnPrepareCompleted(VideoPlayer source)
    {
        player.prepareCompleted -= OnPrepareCompleted;
        player.frame = _afterSkipTime;
        if (!player.isPlaying) TogglePlayPause();
        LoadingScript.StopLoading();
    }

    void SetAspectRatio()
    {
        float width = player.width;
        float height = player.height;
        float aspectRatio = width / height;
        RectTransform videoRectTransform = player2.GetComponent<RectTransform>();
        RectTransform canvasRectTransform = canvas.GetComponent<RectTransform>();
        if (videoRectTransform == null) return;
        // Calculate the new size based on the aspect ratio and target size
        float targetAspectRatio = canvasRectTransform.rect.width / canvasRectTransform.rect.height;

        // A 1920×1080 clip (1.78) in a 1000×1000 canvas (1.0) gets 1000×562.5; a 4:3 clip in a
        // 2000×1000 canvas gets about 1333×1000.
        if (aspectRatio > targetAspectRatio)
        {
            float newHeight = canvasRectTransform.rect.height * targetAspectRatio / aspectRatio;
            videoRectTransform.sizeDelta = new Vector2(canvasRectTransform.rect.width, newHeight);
        }
        else
        {
            float newWidth = canvasRectTransform.rect.width * aspectRatio / targetAspectRatio;
            videoRectTransform.sizeDelta = new Vector2(newWidth, canvasRectTransform.rect.height);

        }
    }

    void Loading()
    {
        _isLoading = true;
        _afterSkipTime = player.frame;
        LoadingScript.Loading("Chargement de la vidéo...", this);
    }

    void StopLoading()
    {
        SetAspectRatio();
        _isLoading = false;
        LoadingScript.StopLoading();
        // Resuming goes through TogglePlayPause so the pause overlay and icons follow.
        if (!player.isPlaying) TogglePlayPause();
    }

    void CheckBeforeStopLoading()
    {
        // Any move of the frame off the recorded value ends loading.
        if (_isLoading &&
            !Mathf.Approximately(player.frame, _afterSkipTime))
            StopLoading();
    }
}
