// Stands in for Mono.Android's Android.Net.Uri: an immutable URI reference kept as its string, parsed into
// scheme, authority, path and segments the way Android does (segments decoded, empty ones skipped).
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        private readonly string _uriString;

        private Uri(string uriString)
        {
            _uriString = uriString;
        }

        /// <summary>Keeps the string as it is; the parts are read from it when asked for, as Android's lazy parse does.</summary>
        public static Uri Parse(string uriString)
        {
            // Android throws NullPointerException for a null string, while this stub throws
            // ArgumentNullException.
            if (uriString == null)
                throw new ArgumentNullException(nameof(uriString));
            return new Uri(uriString);
        }

        /// <summary>The base URI with one more encoded path part after a '/': "content://a" and "b/c" give "content://a/b/c".</summary>
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment)
        {
            return baseUri.BuildUpon().AppendEncodedPath(pathSegment).Build();
        }

        /// <summary>The part before the first ':', or null when the string has no scheme.</summary>
        public string Scheme
        {
            get
            {
                int colon = SchemeEnd();
                return colon == -1 ? null : _uriString.Substring(0, colon);
            }
        }

        private bool IsHierarchical
        {
            get
            {
                int colon = SchemeEnd();
                return colon == -1 || (_uriString.Length > colon + 1 && _uriString[colon + 1] == '/');
            }
        }

        private string EncodedAuthority
        {
            get
            {
                int start = AuthorityStart();
                if (start == -1)
                    return null;
                return _uriString.Substring(start, AuthorityEnd(start) - start);
            }
        }

        public string Authority
        {
            get { return Decode(EncodedAuthority); }
        }

        private string EncodedPath
        {
            get
            {
                if (!IsHierarchical)
                    return null;
                int start = AuthorityStart();
                start = start == -1 ? SchemeEnd() + 1 : AuthorityEnd(start);
                int end = start;
                while (end < _uriString.Length && _uriString[end] != '?' && _uriString[end] != '#')
                    end++;
                return _uriString.Substring(start, end - start);
            }
        }

        /// <summary>The decoded path segments; empty segments (from "//" or a trailing '/') are left out.</summary>
        public IList<string> PathSegments
        {
            get
            {
                var segments = new List<string>();
                string path = EncodedPath;
                if (path == null)
                    return segments.AsReadOnly();
                foreach (string segment in path.Split('/'))
                {
                    if (segment.Length > 0)
                        segments.Add(Decode(segment));
                }
                return segments.AsReadOnly();
            }
        }

        public string LastPathSegment
        {
            get
            {
                IList<string> segments = PathSegments;
                return segments.Count == 0 ? null : segments[segments.Count - 1];
            }
        }

        private string EncodedQuery
        {
            get
            {
                int hash = _uriString.IndexOf('#');
                int question = _uriString.IndexOf('?');
                if (question == -1 || (hash != -1 && hash < question))
                    return null;
                return hash == -1 ? _uriString.Substring(question + 1) : _uriString.Substring(question + 1, hash - question - 1);
            }
        }

        private string EncodedFragment
        {
            get
            {
                int hash = _uriString.IndexOf('#');
                return hash == -1 ? null : _uriString.Substring(hash + 1);
            }
        }

        public Builder BuildUpon()
        {
            if (!IsHierarchical)
            {
                int colon = SchemeEnd();
                return new Builder().Scheme(Scheme).EncodedOpaquePart(_uriString.Substring(colon + 1));
            }
            return new Builder()
                .Scheme(Scheme)
                .EncodedAuthority(EncodedAuthority)
                .EncodedPath(EncodedPath)
                .EncodedQuery(EncodedQuery)
                .EncodedFragment(EncodedFragment);
        }

        public override string ToString()
        {
            return _uriString;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Uri;
            return other != null && other._uriString == _uriString;
        }

        public override int GetHashCode()
        {
            return _uriString.GetHashCode();
        }

        /// <summary>Decodes %XX escapes as UTF-8; a malformed escape stays as it is.</summary>
        private static string Decode(string s)
        {
            if (s == null || s.IndexOf('%') == -1)
                return s;
            try
            {
                return System.Uri.UnescapeDataString(s);
            }
            catch (UriFormatException)
            {
                return s;
            }
        }

        // Index of the scheme's ':' when it comes before any '/', '?' or '#'; else -1.
        private int SchemeEnd()
        {
            // Android's own parse takes the first ':' anywhere in the string, so "a/b:c" has
            // scheme "a/b" there but none here.
            for (int i = 0; i < _uriString.Length; i++)
            {
                char c = _uriString[i];
                if (c == ':')
                    return i;
                if (c == '/' || c == '?' || c == '#')
                    return -1;
            }
            return -1;
        }

        // Index after "//" when the hierarchical part starts with it; else -1.
        private int AuthorityStart()
        {
            int start = SchemeEnd() + 1;
            if (_uriString.Length > start + 1 && _uriString[start] == '/' && _uriString[start + 1] == '/')
                return start + 2;
            return -1;
        }

        private int AuthorityEnd(int start)
        {
            int end = start;
            while (end < _uriString.Length && "/?#".IndexOf(_uriString[end]) == -1)
                end++;
            return end;
        }

        /// <summary>Builds a URI from encoded parts, as Android's Uri.Builder does for the parts the callers set.</summary>
        public sealed class Builder : Java.Lang.Object
        {
            private string _scheme;
            private string _opaquePart;
            private string _authority;
            private string _path;
            private string _query;
            private string _fragment;

            public Builder Scheme(string scheme)
            {
                _scheme = scheme;
                return this;
            }

            public Builder EncodedOpaquePart(string opaquePart)
            {
                _opaquePart = opaquePart;
                return this;
            }

            public Builder EncodedAuthority(string authority)
            {
                _opaquePart = null;
                _authority = authority;
                return this;
            }

            public Builder EncodedPath(string path)
            {
                _opaquePart = null;
                _path = path;
                return this;
            }

            /// <summary>Adds an encoded part after a '/', which is put in only when the path does not already end with one.</summary>
            public Builder AppendEncodedPath(string newSegment)
            {
                _opaquePart = null;
                if (string.IsNullOrEmpty(_path))
                    _path = "/" + newSegment;
                else if (_path.EndsWith("/", StringComparison.Ordinal))
                    _path = _path + newSegment;
                else
                    _path = _path + "/" + newSegment;
                return this;
            }

            public Builder EncodedQuery(string query)
            {
                _opaquePart = null;
                _query = query;
                return this;
            }

            public Builder EncodedFragment(string fragment)
            {
                _fragment = fragment;
                return this;
            }

            public Uri Build()
            {
                var text = new System.Text.StringBuilder();
                if (_scheme != null)
                    text.Append(_scheme).Append(':');
                // Android's Builder throws UnsupportedOperationException for an opaque part with
                // no scheme. This stub builds the string without one.
                if (_opaquePart != null)
                {
                    text.Append(_opaquePart);
                }
                else
                {
                    if (_authority != null)
                        text.Append("//").Append(_authority);
                    // Android's Builder also makes the path absolute when only a scheme is set. So
                    // scheme "a" with path "b" gives "a:/b" there but "a:b" here.
                    if (!string.IsNullOrEmpty(_path))
                    {
                        // A path after an authority is always absolute.
                        if (_authority != null && !_path.StartsWith("/", StringComparison.Ordinal))
                            text.Append('/');
                        text.Append(_path);
                    }
                    if (_query != null)
                        text.Append('?').Append(_query);
                }
                if (_fragment != null)
                    text.Append('#').Append(_fragment);
                return new Uri(text.ToString());
            }
        }
    }
}
