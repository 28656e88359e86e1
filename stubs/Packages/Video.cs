// Stand-in of UnityEngine.Video.VideoPlayer: a clip of fixed length that advances one frame per Update while playing.
namespace UnityEngine.Video
{
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public static ulong ClipFrameCount = 300;

        [SerializeField] string m_Url = "";
        public bool playOnAwake = true;
        public bool isLooping;
        bool _started, _preparing;
        long _frame;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public ulong frameCount => isPrepared ? ClipFrameCount : 0;
        public float frameRate => 30f;
        public uint width => isPrepared ? 1920u : 0u;
        public uint height => isPrepared ? 1080u : 0u;

        public string url
        {
            get => m_Url;
            set
            {
                if (m_Url == value) return;
                m_Url = value ?? "";
                isPlaying = isPrepared = _preparing = false;
                _frame = 0;
            }
        }

        public long frame
        {
            get => _frame;
            set => _frame = isPrepared ? System.Math.Clamp(value, 0, (long)ClipFrameCount - 1) : 0;
        }

        public void Prepare()
        {
            if (!string.IsNullOrEmpty(m_Url)) _preparing = true;
        }

        public void Play()
        {
            if (string.IsNullOrEmpty(m_Url)) return;
            // Unity prepares an unprepared player asynchronously before playing; here preparation
            // finishes at once and prepareCompleted is raised inside Play.
            if (!isPrepared) FinishPrepare();
            isPlaying = true;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            _frame = 0;
        }

        void FinishPrepare()
        {
            _preparing = false;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        void Update()
        {
            if (_preparing) FinishPrepare();
            else if (!isPlaying && playOnAwake && !_started && !string.IsNullOrEmpty(m_Url))
            {
                _started = true;
                Play();
                return;
            }
            if (!isPlaying) return;
            if (_frame < (long)ClipFrameCount - 1) _frame++;
            if (_frame < (long)ClipFrameCount - 1) return;
            if (isLooping) _frame = 0; else isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
