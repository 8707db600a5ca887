// Stands in for Mono.Android's Android.Widget VideoView and SearchView: the video view keeps its path, position
// and playing state (nothing plays); the search view keeps its query and raises QueryTextChange/QueryTextSubmit.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Media and search widgets that only record calls: the video view keeps its path, position and
    /// a playing flag without playing anything, and the search view keeps its query text and raises
    /// its query events.
    /// </summary>
    public class VideoView : View
    {
        public VideoView(Context context) : base(context)
        {
        }

        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string VideoPath { get; private set; }
        public bool IsPlaying { get; private set; }
        public int CurrentPosition { get; private set; }
        /// <summary>
        /// Always -1, unlike Android, which gives the clip length once it is prepared.
        /// </summary>
        public int Duration { get { return -1; } }

        public void SetVideoPath(string path)
        {
            VideoPath = path;
            CurrentPosition = 0;
        }

        public void Start()
        {
            IsPlaying = true;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        public void StopPlayback()
        {
            IsPlaying = false;
            CurrentPosition = 0;
        }

        public void SeekTo(int msec)
        {
            CurrentPosition = msec;
        }

        public void Resume()
        {
        }

        public void SetMediaController(MediaController controller)
        {
        }
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context)
        {
        }

        public void SetAnchorView(View view)
        {
        }
    }

    public class SearchView : LinearLayout
    {
        private string _query = "";

        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public event EventHandler<CloseEventArgs> Close;

        /// <summary>The query field (the search view here) gained or lost focus.</summary>
        public event EventHandler<FocusChangeEventArgs> QueryTextFocusChange;

        public string Query
        {
            get { return _query; }
        }

        public string QueryHint { get; set; }
        public bool Iconified { get; set; } = true;

        public void SetIconifiedByDefault(bool iconified)
        {
            Iconified = iconified;
        }

        protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Android.Graphics.Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
            if (QueryTextFocusChange != null)
                QueryTextFocusChange(this, new FocusChangeEventArgs(gainFocus));
        }

        /// <summary>Sets the query (QueryTextChange), and with submit also submits it (QueryTextSubmit).</summary>
        public void SetQuery(string query, bool submit)
        {
            _query = query ?? "";
            if (QueryTextChange != null)
                QueryTextChange(this, new QueryTextChangeEventArgs(true, _query));
            // Submits even an empty query, unlike Android, which skips submitting an empty one.
            if (submit && QueryTextSubmit != null)
                QueryTextSubmit(this, new QueryTextSubmitEventArgs(true, _query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }
            public string NewText { get; private set; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }
            public string Query { get; private set; }
        }

        public class CloseEventArgs : EventArgs
        {
            public CloseEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }
}
