/*
 * Builds the content URIs for the app's provider from one base URI and holds the column names that
 * several tables share.
 */
using Android.Content;
using Android.Net;
using Android.Widget;
using System;
using Gemini.Models;

namespace Gemini.Repository
{
	public class CommonContract
	{
		public const string AUTHORITY = "com.lanlador.gemini";
		public static Android.Net.Uri CONTENT_URI = Android.Net.Uri.Parse("content://" + AUTHORITY);

		public static string _ID = "_id";

		public const string LAST_UPDATED = "last_updated";
		public const string LAST_UPDATED_TIMEZONE = "last_updated_timezone";

		public static Android.Net.Uri CreateUri(string format, params Object[] args)
		{
			return Android.Net.Uri.WithAppendedPath(CONTENT_URI, string.Format(format, args));
		}
	}
}
