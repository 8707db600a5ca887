/*
 * Names the column keys, table name and content MIME types for test references. It also builds
 * their content URIs through CommonContract.CreateUri: one for the whole collection and one for a
 * single reference by id.
 */
using Android.Database;
using Android.Net;
using Gemini.Models;
using Gemini.Providers;
using Newtonsoft.Json;

namespace Gemini.Repository
{
    public class ReferenceContract
    {
        public static string PROJECT_UID = "project_uid";
        public static string FIBERGROUP_UID = "fibergroup_uid";
        public static string FIBER = "fiber";
        public static string DATA = "data";

        /// <summary>
        /// The dir type describes a cursor over many references; the item type describes a cursor
        /// over a single one.
        /// </summary>
        public static string CONTENT_TYPE_LIST = "vnd.android.cursor.dir/vnd.com.lanlador.gemini.testreferences";
        public static string CONTENT_TYPE_ITEM = "vnd.android.cursor.item/vnd.com.lanlador.gemini.testreferences";
        public static string TABLE_NAME = "testreferences";

        public static Uri ContentUri()
        {
            return CommonContract.CreateUri("reference/");
        }

        public static Uri ContentUriWithReferenceId(long referenceId)
        {
            return CommonContract.CreateUri("reference/{0}", referenceId);
        }
    }
}
