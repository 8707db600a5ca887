// Stands in for Mono.Android's Android.Content.UriMatcher: a tree of authority and path segments; "#" matches a
// segment of digits, "*" any one segment. Like Android's, each level takes the first child that matches, in the
// order the paths were added, and does not go back to try another.
using System.Collections.Generic;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public class UriMatcher : Java.Lang.Object
    {
        public const int NoMatch = -1;

        private readonly List<UriMatcher> _children = new List<UriMatcher>();
        private string _text;
        private int _code;

        public UriMatcher(int code)
        {
            _code = code;
        }

        private UriMatcher()
        {
            _code = NoMatch;
        }

        /// <summary>Adds "authority/path" with its code; a leading '/' and empty segments of the path are left out.</summary>
        public void AddURI(string authority, string path, int code)
        {
            var tokens = new List<string> { authority };
            if (path != null)
            {
                foreach (string token in path.Split('/'))
                {
                    if (token.Length > 0)
                        tokens.Add(token);
                }
            }
            UriMatcher node = this;
            foreach (string token in tokens)
            {
                UriMatcher child = node._children.Find(c => c._text == token);
                if (child == null)
                {
                    child = new UriMatcher { _text = token };
                    node._children.Add(child);
                }
                node = child;
            }
            node._code = code;
        }

        /// <summary>The code of the path the URI matches, or NoMatch.</summary>
        public int Match(Uri uri)
        {
            var segments = new List<string> { uri.Authority };
            segments.AddRange(uri.PathSegments);
            UriMatcher node = this;
            foreach (string segment in segments)
            {
                UriMatcher next = node._children.Find(c => c.Matches(segment));
                if (next == null)
                    return NoMatch;
                node = next;
            }
            return node._code;
        }

        private bool Matches(string segment)
        {
            switch (_text)
            {
                case "#":
                    if (segment == null || segment.Length == 0)
                        return false;
                    foreach (char c in segment)
                    {
                        if (c < '0' || c > '9')
                            return false;
                    }
                    return true;
                case "*":
                    return true;
                default:
                    return _text == segment;
            }
        }
    }
}
