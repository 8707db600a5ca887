/*
 * Stores software version records (id, package, version and url) through the content resolver.
 * CreateFromCursor reads the same literal column names that ContentValuesAndroid and ContentValues
 * write, so renaming a column means changing all three. None of its methods sends a change message
 * through the messenger.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Net;
using Gemini.Content;
using Gemini.DataAccess;
using Gemini.Shared;
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Repository
{
    public class SoftwareVersionRepository : BaseRepository<SoftwareVersion>, ISoftwareVersionRepository
    {

        public SoftwareVersionRepository(Context context, IMessenger messenger) : base(context, messenger)
        {}

        /// <summary>
        /// Always inserts, carrying the caller's Id into _ID, and returns the same instance
        /// unchanged; the Uri the resolver returns is not read.
        /// </summary>
        public SoftwareVersion Put(SoftwareVersion software)
        {
            IContentValuesAndroid cv = ContentValuesAndroid(software);
            _context.ContentResolver.Insert(SoftwareVersionContract.ContentUri(), cv.AndroidContentValues);
            return software;
        }

        public SoftwareVersion Get(string id)
        {
            // Ids are text; a quote in the id is doubled so it stays inside the literal.
            return First(SoftwareVersionContract.ContentUri(), "{0} = '{1}'", CommonContract._ID, id?.Replace("'", "''"));
        }

        public IList<SoftwareVersion> List()
        {
            return List(SoftwareVersionContract.ContentUri());
        }

        /// <summary>
        /// Reads the row back using the same literal column names the two writers use.
        /// </summary>
        public override SoftwareVersion CreateFromCursor(IDataCursor cursor)
        {
            return new SoftwareVersion()
            {
                Id = cursor.GetString(cursor.GetColumnIndex(CommonContract._ID)),
                Package = cursor.GetString(cursor.GetColumnIndex("package")),
                Version = cursor.GetString(cursor.GetColumnIndex("version")),
                Url = cursor.GetString(cursor.GetColumnIndex("url"))
            };
        }

        protected internal virtual IContentValuesAndroid ContentValuesAndroid(SoftwareVersion softwareVersion)
        {
            ContentValueContainer cv = new ContentValueContainer(new ContentValues());

            cv.Put(CommonContract._ID, softwareVersion.Id);
            cv.Put("package", softwareVersion.Package);
            cv.Put("version", softwareVersion.Version);
            cv.Put("url", softwareVersion.Url);

            return cv;
        }
        /// <summary>
        /// Builds the same four columns as ContentValuesAndroid; keep the two in step when columns
        /// change.
        /// </summary>
        public override IContentValues ContentValues(SoftwareVersion softwareVersion)
        {
            ContentValueContainer cv = new ContentValueContainer(new ContentValues());

            cv.Put(CommonContract._ID, softwareVersion.Id);
            cv.Put("package", softwareVersion.Package);
            cv.Put("version", softwareVersion.Version);
            cv.Put("url", softwareVersion.Url);

            return cv;
        }
    }
}
