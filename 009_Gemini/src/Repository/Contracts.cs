/*
 * Each contract class pairs a table name and its column names with static methods that turn ids
 * into provider URIs through CommonContract.CreateUri. The repositories use these URIs to target
 * rows through the ContentResolver, and use the column constants both as ContentValues keys when
 * writing and as cursor column names when reading. A column string has to match on both sides, or
 * reads and writes miss each other. The CONTENT_TYPE strings follow Android's cursor MIME
 * convention: the "dir" form is for a many-row result and the "item" form is for a single row.
 */
using System;
using Gemini.Models;
using LANLADOR.Foundation.Common;
using Android.Net;

namespace Gemini.Repository
{
	public class FiberGroupContract
	{
		public static string CONTENT_TYPE_LIST = "vnd.android.cursor.dir/vnd.com.lanlador.gemini.fibergroups";
		public static string CONTENT_TYPE_ITEM = "vnd.android.cursor.item/vnd.com.lanlador.gemini.fibergroups";

		public static string TABLE_NAME = "fibergroups";
		public const string NAME = "name";
		public const string PROJECT_UID = "project_uid";
		public const string FIBER_TYPE = "fiber_type";
		public const string START_FIBER = "start_fiber";
		public const string FIBER_COUNT = "fiber_count";
		public const string END_1_CONNECTOR = "end_1_connector";
		public const string END_2_CONNECTOR = "end_2_connector";
		public const string END_1_NAME = "end_1_name";
		public const string END_2_NAME = "end_2_name";
		public const string MPO_POLARITY = "mpo_polarity";
		public const string CONNECTION_COUNT = "connection_count";
		public const string SPLICE_COUNT = "splice_count";
		public const string DELETED = "deleted";
		public const string PROGRESS_PASSED = "progress_passed";
		public const string PROGRESS_FAILED = "progress_failed";
		public const string PROGRESS_TOTAL = "progress_total";

		/// <summary>
		/// Returns the collection path "fibergroup/"; the trailing slash is kept in the appended
		/// path.
		/// </summary>
		public static Android.Net.Uri ContentUri()
		{
			return CommonContract.CreateUri("fibergroup/");
		}

		/// <summary>
		/// Nests the collection under a project, for example "p1" gives project/p1/fibergroup/.
		/// </summary>
		public static Android.Net.Uri ContentUri(string projectId)
		{
			return CommonContract.CreateUri("project/{0}/fibergroup/", projectId);
		}

		/// <summary>
		/// Any exception raised while reading project.Uid or building the URI, such as a
		/// NullReferenceException for a null project, is logged and swallowed, so callers must be
		/// ready for a null result.
		/// </summary>
		public static Android.Net.Uri ContentUri(Project project)
		{
			Android.Net.Uri result = null;
			try
			{
				result = FiberGroupContract.ContentUri(project.Uid);
			}
			catch (Exception ex)
			{
                Logger.GetLogger().Log(string.Format("Error retrieving uid={0}", ex));
			}
			return result;
		}

		public static Android.Net.Uri ContentUriWithFiberGroupId(FiberGroup fiberGroup)
		{
			return FiberGroupContract.ContentUriWithFiberGroupId(fiberGroup.ProjectUid, fiberGroup.Uid);
		}

		/// <summary>
		/// The resulting path has the form fibergroup/{fiberGroupId}, for example fibergroup/fg1
		/// for "fg1".
		/// </summary>
		public static Android.Net.Uri ContentUriWithFiberGroupId(string projectId, string fiberGroupId)
		{
			return CommonContract.CreateUri("fibergroup/{0}", fiberGroupId);
		}

		/// <summary>
		/// Both segments come from the given group, so ProjectUid and Uid must be set; a null in
		/// either formats as an empty segment, such as project//fibergroup/fg1/nextwithsort.
		/// </summary>
		public static Android.Net.Uri ContentUriForNextFiberGroup(FiberGroup fiberGroup)
		{
			return CommonContract.CreateUri("project/{0}/fibergroup/{1}/nextwithsort", fiberGroup.ProjectUid, fiberGroup.Uid);
		}

		/// <summary>
		/// Builds the same shape as the next-group URI but ends in previouswithsort.
		/// </summary>
		public static Android.Net.Uri ContentUriForPreviousFiberGroup(FiberGroup fiberGroup)
		{
			return CommonContract.CreateUri("project/{0}/fibergroup/{1}/previouswithsort", fiberGroup.ProjectUid, fiberGroup.Uid);
		}
	}

	/// <summary>
	/// Holds the column names for a table that pairs fiber group uids with test setup uids. Note
	/// that its URI path "fibergroupstestsetups" is spelled differently from TABLE_NAME.
	/// </summary>
	public class FiberGroupJoinContract
	{
		public const string TABLE_NAME = "fibergroup_testsetup";
		public const string FIBERGROUP_UID = "fibergroup_uid";
		public const string TESTSETUP_UID = "testsetup_uid";

		public static Android.Net.Uri ContentUri()
		{
			return CommonContract.CreateUri("fibergroupstestsetups/");
		}

		/// <summary>
		/// Keys the URI by the fiber group uid alone, for example fibergroupstestsetups/fg1.
		/// </summary>
		public static Android.Net.Uri ContentUriWithFiberGroupUid(string fiberGroupUid)
		{
			return CommonContract.CreateUri("fibergroupstestsetups/{0}", fiberGroupUid);
		}
	}

	/// <summary>
	/// Inheriting CommonContract makes the shared static members, such as _ID, LAST_UPDATED and
	/// CreateUri, reachable through LimitContract as well.
	/// </summary>
	public class LimitContract : CommonContract
	{
		public static string TABLE_NAME = "test_limit";

		public static string FIBER_TYPE = "fiber_type";
		public static string NAME = "name";
		public static string DESCRIPTION = "description";
		public static string MAX_LENGTH = "max_length";
		public static string LOSS_TYPE = "loss_type";
		public static string LOSS_THRESHOLDS = "loss_thresholds";
		public static string LOSS_PER_SPLICE = "loss_per_splice";
		public static string LOSS_PER_CONNECTOR = "loss_per_connector";
		public static string ARCHIVED = "archived";
		public static string LOCAL = "local";

		/// <summary>
		/// These names use camel or Pascal case instead of the snake_case of the other columns, so
		/// anything that reads or writes them must use these exact strings.
		/// </summary>
		public static string IS_CUSTOM_TEST_LIMIT = "IsCustomTestLimit";
		public static string LOSS_PER_TESTCORD_TO_TESTCORD = "loss_per_testcord_to_testcord";
		public static string LOSS_PER_TESTCORD_TO_FUT = "loss_per_testcord_to_fut";
		public static string REFERENCE_METHODS_SUPPORTED = "reference_methods_supported";
        public static string OBSOLETE = "obsolete";

		 public static string CALC_TO_USE = "calculationToUse";
         public static string STD_TYPE = "stdType";
		 public static string CAT_TYPE = "catType";

		public static Android.Net.Uri ContentUri()
		{
			return CommonContract.CreateUri("limit/");
		}

		/// <summary>
		/// Takes the limit id as a string and appends it unchanged, giving limit/{id}.
		/// </summary>
		public static Android.Net.Uri ContentUriWithId(string id)
		{
			return CommonContract.CreateUri("limit/{0}", id);
		}
	}

	/// <summary>
	/// Rows here record project uids that were marked deleted. ProjectRepository writes them
	/// through ContentUri(projectId), lists them through ContentUri() and removes them one id at a
	/// time.
	/// </summary>
	public class DeletedProjectsContract
	{
		public static string TABLE_NAME = "deleted_projects";

		public static Android.Net.Uri ContentUri()
		{
			return CommonContract.CreateUri("deletedproject/");
		}

		public static Android.Net.Uri ContentUri(string projectId)
		{
			return CommonContract.CreateUri("deletedproject/{0}", projectId);
		}
	}

	/// <summary>
	/// This class has no _ID of its own; the project's uid is stored under CommonContract._ID by
	/// ProjectRepository.
	/// </summary>
	public class ProjectContract
	{
		public static string CONTENT_TYPE_LIST = "vnd.android.cursor.dir/vnd.com.lanlador.gemini.projects";
		public static string CONTENT_TYPE_ITEM = "vnd.android.cursor.item/vnd.com.lanlador.gemini.projects";

		public static string TABLE_NAME = "projects";
		public static string NAME = "name";
		public static string LOCAL = "local";
		public static string LAST_SYNC_UP_TIME = "last_sync_up_time";
		public static string LAST_SYNC_DOWN_TIME = "last_sync_down_time";
		public static string PROGRESS_PASSED = "progress_passed";
		public static string PROGRESS_FAILED = "progress_failed";
		public static string PROGRESS_TOTAL = "progress_total";

		/// <summary>
		/// Builds project/{projectId}, for example project/p1. ProjectRepository uses it for both
		/// updates and deletes of a single project.
		/// </summary>
		public static Android.Net.Uri ContentUriWithProjectId(string projectId)
		{
			return CommonContract.CreateUri("project/{0}", projectId);
		}

		public static Android.Net.Uri ContentUri()
		{
			return CommonContract.CreateUri("project/");
		}
	}

	public class ResultContract
	{
		public static string CONTENT_TYPE_LIST = "vnd.android.cursor.dir/vnd.com.lanlador.gemini.results";
		public static string CONTENT_TYPE_ITEM = "vnd.android.cursor.item/vnd.com.lanlador.gemini.results";

		public static readonly string REMOTE_TEST_INFORMATION = "remote_test_information";
		public static readonly string MAIN_TEST_INFORMATION = "main_test_information";

		public static string TABLE_NAME = "results";
		public static string PROJECT_UID = "project_uid";
		public static string FIBERGROUP_UID = "fibergroup_uid";
		public static string FIBER = "fiber";
		public static string PASSED = "passed";
		public static string COMPLETE = "complete";
		public static string DATA = "data";

		public static Android.Net.Uri ContentUri()
		{
			return CommonContract.CreateUri("result/");
		}

		/// <summary>
		/// The long id formats as a plain decimal number, so 42 becomes result/42.
		/// </summary>
		public static Android.Net.Uri ContentUriWithResultId(long resultId)
		{
			return CommonContract.CreateUri("result/{0}", resultId);
		}
	}

	/// <summary>
	/// Holds the package, version and url columns of the software table, with one collection URI
	/// and no per-item URI.
	/// </summary>
	public class SoftwareVersionContract
	{
		public static string TABLE_NAME = "software";
		public const string PACKAGE = "package";
		public const string VERSION = "version";
		public const string URL = "url";

		public static Android.Net.Uri ContentUri()
		{
			return CommonContract.CreateUri("software/");
		}
	}


	/// <summary>
	/// Holds the columns of a test setup row, including the limit id and the ORL limit id that the
	/// row stores.
	/// </summary>
	public class TestSetupContract
	{
		public static string TABLE_NAME = "testsetups";
		public static string NAME = "name";
		public static string LOCAL = "local";
		public static string DESCRIPTION = "description";
		public static string TYPE = "type";
		public static string FIBER_MODE = "fiber_mode";
		public static string EFI_RULE = "efi_rule";
		public static string LIMIT_ID = "limit_id";
		public static string DIRECTION = "direction";
		public static string EFI_ENDS = "efi_ends";
		public static string TEST_METHOD = "test_method";
		public static string LOOP_SIZE = "loop_size";
		public static string PAIR_MODE = "pair_mode";
		public static string ARCHIVED = "archived";


		public static string RUN_ORL_TEST = "run_orl_test";
		public static string ORL_TEST_LIMIT_ID = "orl_test_limit_id";
		public static string RUN_OLTS_TEST = "run_olts_test";

		public static string CONTENT_TYPE_LIST = "vnd.android.cursor.dir/vnd.com.lanlador.gemini.testsetups";
		public static string CONTENT_TYPE_ITEM = "vnd.android.cursor.item/vnd.com.lanlador.gemini.testsetups";

		public static Android.Net.Uri ContentUri()
		{
			return CommonContract.CreateUri("testsetup/");
		}

		public static Android.Net.Uri ContentUriWithTestSetupId(string testSetupId)
		{
			// Appends the id unchanged, giving testsetup/{testSetupId}.
			return CommonContract.CreateUri("testsetup/{0}", testSetupId);
		}
	}
}
