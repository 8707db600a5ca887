/*
 * Registers an unexported content provider that holds no data. OnCreate reports a successful
 * start. Every query, type lookup and insert returns null. Every update and delete reports zero
 * affected rows.
 */
using System;

using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Uri = Android.Net.Uri;

namespace LANLADOR.AppShell.Services.Android
{
    /// <summary>
    /// The authority string is taken as written in the attribute, and Exported = false keeps the
    /// provider reachable only from within this app.
    /// </summary>
    [ContentProvider(new[] { "@PACKAGE_NAME@" }, Exported = false)]
    public class ProjectProvider : ContentProvider
    {
        public override bool OnCreate()
        {
            return true;
        }
        public override ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // Callers always get a null cursor, so they must handle the absence of results.
            return null;
        }
        public override string GetType(Uri uri)
        {
            return null;
        }
        public override int Delete(Uri uri, string selection, string[] selectionArgs)
        {
            return 0;
        }
        public override Uri Insert(Uri uri, ContentValues values)
        {
            return null;
        }
        public override int Update(Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            return 0;
        }
    }
}
