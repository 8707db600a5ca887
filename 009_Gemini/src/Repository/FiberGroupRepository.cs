/*
 * Stores and reads fiber groups through the Android content resolver, mapping each row to a
 * FiberGroup and back, and keeps a join table that links each group to its test setups. Reads go
 * through CreateCursor into First or All and then CreateFromCursor, which also loads the linked
 * test setups, so each group read costs one join query plus one lookup per test setup. Writes
 * update the group row, rebuild its join rows, and then send a LocalRepositoryChangedMessage. Most
 * queries add the NotDeleted filter, and list and search order follows the sort saved in shared
 * preferences.
 */
namespace Gemini.Repository
{
	using System.Collections.Generic;
	using System;
	using System.Linq;
	using Android.Content;
	using Content;
	using DataAccess;
	using Framework.Helpers;
	using Models;
	using Models.Constants;
	using Providers;
	using Utilities;
	using LANLADOR.Foundation.Common;
	using GalaSoft.MvvmLight.Messaging;
	using Gemini.Shared;

	public class FiberGroupRepository : BaseRepository<FiberGroup>, IFiberGroupRepository
	{
		/// <summary>
		/// Used only by LoadAssociatedTestSetups, to turn the test setup uids stored in the join
		/// table into TestSetup objects.
		/// </summary>
		protected internal TestSetupRepository _testSetupRepository;

		public FiberGroupRepository(Context context, TestSetupRepository testSetupRepository, IMessenger messenger)
			: base(context, messenger)
		{
			_testSetupRepository = testSetupRepository;
		}

		public void Save(FiberGroup fiberGroup, bool updatedClientSide)
		{
			// FiberGroups are UUID
			if (fiberGroup.Uid == null)
			{
				throw new Exception(String.Format("Cannot save fiber group '{0}' without a UUID", fiberGroup.Name));
			}

			// A false flag keeps the LastUpdated value the object already carries.
			if (updatedClientSide)
			{
				fiberGroup.LastUpdated = Timestamp.CurrentTimestamp();
			}

			// The row is written with Update against the group's own URI. The join rows are
			// rebuilt only after this call, and the change message is sent last.
			this._context.ContentResolver.Update(
				FiberGroupContract.ContentUriWithFiberGroupId(fiberGroup),
				ContentValuesAndroid(fiberGroup).AndroidContentValues, null, null);

			AssociateTestSetups(fiberGroup);

			this._messenger.Send(new LocalRepositoryChangedMessage());
		}

		public FiberGroup Get(string uid)
		{
			// Single quotes in the uid are doubled by EscapeSql, because the value is put straight
			// into the SQL text.
			return First(FiberGroupContract.ContentUri(), String.Format("{0} = '{1}'", CommonContract._ID, EscapeSql(uid)));
		}

		public FiberGroup Get(string projectId, string id)
		{
			return First(FiberGroupContract.ContentUriWithFiberGroupId(projectId, id), null);
		}

		public IList<FiberGroup> ListAll()
		{
			return List(FiberGroupContract.ContentUri(), NotDeleted);
		}

		public IList<FiberGroup> List(Project project)
		{
			return List(project.Uid);
		}

		public IList<FiberGroup> List(string projectId)
		{
			return List(FiberGroupContract.ContentUri(projectId), NotDeleted);
		}

		public FiberGroup GetFirstForProject(string projectId)
		{
			return First(FiberGroupContract.ContentUri(projectId), NotDeleted);
		}

		public FiberGroup FindByProjectUidAndName(string projectUid, string name)
		{
			// The filter combines project, exact name and the not-deleted flag. For example,
			// project "p1" and name "A" give project_uid = 'p1' AND name = 'A' AND deleted = 0.
			var selection = String.Format("{0} = '{1}' AND {2} = '{3}' AND {4} ",
				"project_uid", EscapeSql(projectUid), "name", EscapeSql(name), NotDeleted);
			return First(FiberGroupContract.ContentUri(), selection);
		}

		public IList<FiberGroup> FindModifiedAfter(Project project, long lastSync)
		{
			// No deleted filter is added here, so rows flagged deleted with last_updated at or
			// after lastSync are returned as well.
			return List(FiberGroupContract.ContentUri(), "{0} = '{1}' AND {2} >= {3}",
				"project_uid", EscapeSql(project.Uid), "last_updated", lastSync);
		}

		public FiberGroup NextFiberGroup(FiberGroup fiberGroup)
		{
			FiberGroup nextFG = null;
			using (IDataCursor cursor = CreateCursor(FiberGroupContract.ContentUriForNextFiberGroup(fiberGroup), NotDeleted))
			{
				if (cursor == null)
				{
					return null;
				}

				// Walks forward until a row's _ID matches, then steps one row on. For rows A, B, C
				// and group B, the walk passes A, matches B and returns C. For group C the loop
				// stops on C, because it is the last row, and the result is null.
				cursor.MoveToFirst();
				while (!cursor.IsLast)
				{
					if (GetFiberGroupIdFromCursor(cursor) == fiberGroup.Uid)
					{
						cursor.MoveToNext();
						nextFG = CreateFromCursor(cursor);
						break;
					}
					cursor.MoveToNext();
				}
			}
			return nextFG;
		}

		public FiberGroup PreviousFiberGroup(FiberGroup fiberGroup)
		{
			FiberGroup prevFG = null;
			using (IDataCursor cursor = CreateCursor(FiberGroupContract.ContentUriForPreviousFiberGroup(fiberGroup), NotDeleted))
			{
				if (cursor == null)
				{
					return null;
				}
				// Mirrors NextFiberGroup from the end of the cursor. For rows A, B, C and group B,
				// it returns A. For group A the loop stops on the first row, and the result is
				// null.
				cursor.MoveToLast();
				while (!cursor.IsFirst)
				{
					if (GetFiberGroupIdFromCursor(cursor) == fiberGroup.Uid)
					{
						cursor.MoveToPrevious();
						prevFG = CreateFromCursor(cursor);
						break;
					}
					cursor.MoveToPrevious();
				}
			}
			return prevFG;
		}

		public bool HasNextFiberGroup(FiberGroup fiberGroup)
		{
			var hasNext = false;
			using (IDataCursor cursor = CreateCursor(FiberGroupContract.ContentUriForNextFiberGroup(fiberGroup), NotDeleted))
			{
				if (cursor == null)
				{
					return false;
				}
				cursor.MoveToFirst();
				// A match counts only if it is not on the last row, which is the same condition
				// under which NextFiberGroup finds a next group.
				while (!cursor.IsLast)
				{
					if (GetFiberGroupIdFromCursor(cursor) == fiberGroup.Uid)
					{
						hasNext = true;
						break;
					}
					cursor.MoveToNext();
				}
			}
			return hasNext;
		}

		public bool HasPreviousFiberGroup(FiberGroup fiberGroup)
		{
			var hasPrev = false;
			using (IDataCursor cursor = CreateCursor(FiberGroupContract.ContentUriForPreviousFiberGroup(fiberGroup), NotDeleted))
			{
				if (cursor == null)
				{
					return false;
				}
				cursor.MoveToLast();
				// A match counts only if it is not on the first row, in line with
				// PreviousFiberGroup.
				while (!cursor.IsFirst)
				{
					if (GetFiberGroupIdFromCursor(cursor) == fiberGroup.Uid)
					{
						hasPrev = true;
						break;
					}
					cursor.MoveToPrevious();
				}
			}
			return hasPrev;
		}

		public void DeleteAllForProject(string projectUid)
		{
			// List returns only groups not flagged deleted, so join rows are cleared for those
			// groups before the whole project's group rows are deleted.
			var fgs = List(projectUid);
			if (fgs == null)
			{
				return;
			}
			foreach (var fg in fgs)
			{
				UnassociateTestSetups(fg);
			}
			this._context.ContentResolver.Delete(FiberGroupContract.ContentUri(projectUid), null, null);

			this._messenger.Send(new LocalRepositoryChangedMessage());
		}

		public void Delete(FiberGroup fiberGroup)
		{
			// The join rows are removed before the group row. Both are keyed by the group's uid.
			UnassociateTestSetups(fiberGroup);
			this._context.ContentResolver.Delete(FiberGroupContract.ContentUriWithFiberGroupId(fiberGroup.ProjectUid, fiberGroup.Uid), null, null);
			this._messenger.Send(new LocalRepositoryChangedMessage());
		}

		public virtual IDataCursor FilterNameCursor(Project project, String query)
		{
			// The raw cursor is wrapped even when FilterNameCursorPIV returned null after an
			// error.
			return new DataCursor(FilterNameCursorPIV(project, query));
		}

		/// <summary>
		///     Filter the fiber groups of the specified project whose name contains the specified query.
		/// </summary>
		/// <param name="projectId"></param>
		/// <param name="query"></param>
		/// <returns> A list of fiberGroups </returns>
		public IList<FiberGroup> FilterByName(String projectId, String query)
		{
			if (string.IsNullOrWhiteSpace(query))
			{
				// A blank query matches nothing here, while FilterNameCursorPIV treats a short
				// query as no filter.
				return new List<FiberGroup>();
			}
			return List(
				FiberGroupContract.ContentUri(projectId), "{0} LIKE '%{1}%' AND {2}",
				"name", EscapeSql(query.ToLower()), NotDeleted);
		}

		protected internal virtual Android.Database.ICursor FilterNameCursorPIV(Project project, String query)
		{
			var selection = NotDeleted;
			// A query of one character adds no name filter, so the cursor then holds every
			// non-deleted group. The query is lowercased and matched against lower(name), so the
			// match ignores case.
			if (query.Length > 1)
			{
				selection += String.Format(" AND lower({0}) like '%{1}%'", "name", EscapeSql(query.ToLower()));
			}
			var sort = GetSort();

			try
			{
				// LoadInBackground runs the query on the calling thread. Any exception is logged,
				// and null is returned.
				return (Android.Database.ICursor)new CursorLoader(this._context, FiberGroupContract.ContentUri(project), null, selection, null,
					sort).LoadInBackground();
			}
			catch (Exception e)
			{
				Logger.GetLogger().Log("Error creating cursor {0}.  Exception={1}", query, e);
				return null;
			}
		}

		/// <summary>
		///     Lists and searches come in the sort saved by the fiber group sort dialog.
		/// </summary>
		protected override string SortOrder => GetSort();

		private IDataCursor CreateCursor(Android.Net.Uri uri, string selection)
		{
			// No projection and no sort order are passed, so every column comes back in the
			// provider's default order.
			return new DataCursor(this._context.ContentResolver.Query(uri, null, selection, null, null));
		}

		private string GetSort()
		{
			string sort = null;
			var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
			var sortAsc = prefs.GetBoolean(Constants.FiberGroupSortAsc, false);
			var sortColumn = prefs.GetString(Constants.FiberGroupSort, null);
			// With no saved column the result is null, and the provider's default order applies.
			// For example, "fiber_count" with the ascending flag set gives "fiber_count ASC, name
			// ASC", and "name" with the flag unset gives "name DESC".
			if (sortColumn != null)
			{
				sort = sortColumn;
				sort += sortAsc ? " ASC" : " DESC";

				// Always sort by name after the field sort
				if (sortColumn != "name")
				{
					sort += ", name ASC";
				}
			}
			return sort;
		}

		private static string EscapeSql(string value)
		{
			// Doubles each single quote so the value can sit inside a quoted SQL literal. For
			// example, it's becomes it''s. A null value stays null.
			return value == null ? null : value.Replace("'", "''");
		}

		#region FiberGroupTestSetup (Join)

		/// <summary>
		///     Disassociate all test setups from the specified fiber group.
		/// </summary>
		/// <param name="fiberGroup">   </param>
		public void UnassociateTestSetups(FiberGroup fiberGroup)
		{
			// Deletes every join row for this group's uid and leaves the test setup rows
			// themselves untouched.
			this._context.ContentResolver.Delete(FiberGroupJoinContract.ContentUriWithFiberGroupUid(fiberGroup.Uid),
				null, null);
		}

		public void AssociateTestSetups(FiberGroup fiberGroup)
		{
			// All existing links are cleared first, so saving the same group again never leaves
			// duplicate join rows.
			UnassociateTestSetups(fiberGroup);

			foreach (var testSetup in fiberGroup.TestSetups)
			{
				AssociateTestSetups(new FiberGroupTestSetup(fiberGroup.Uid, testSetup.Uid));
			}
		}

		private void AssociateTestSetups(FiberGroupTestSetup fiberGroupTestSetup)
		{
			var uri =
				this._context.ContentResolver.Insert(FiberGroupJoinContract.ContentUri(),
					ContentValuesAndroid((IFiberGroupTestSetup)fiberGroupTestSetup).AndroidContentValues);
			// The provider's insert URI ends in the new row id, which is parsed and stored on the
			// join object.
			fiberGroupTestSetup.Id = Convert.ToInt64(uri.LastPathSegment);
		}

		public IList<TestSetup> LoadAssociatedTestSetups(FiberGroup fiberGroup)
		{
			Android.Database.ICursor cursor = null;
			var testsetups = new List<string>();
			try
			{
				cursor = this._context.ContentResolver.Query(FiberGroupJoinContract.ContentUriWithFiberGroupUid(fiberGroup.Uid), null, null, null, null);

				if (cursor == null)
				{
					return new List<TestSetup>();
				}

				// The cursor is fully read and then closed in the finally block before any test
				// setup lookup runs.
				while (cursor.MoveToNext())
				{
					testsetups.Add(cursor.GetString(cursor.GetColumnIndex("testsetup_uid")));
				}
			}
			finally
			{
				if (cursor != null)
				{
					CursorHelper.CloseAndDisposeCursor(cursor);
				}
			}

			// Each uid is resolved through the test setup repository, keeping the order of the
			// join rows.
			return testsetups.Select(uid => this._testSetupRepository.Get(uid)).ToList();
		}
		#endregion

		protected internal FiberGroup First(Android.Net.Uri uri, string selection)
		{
			using (IDataCursor cursor = CreateCursor(uri, selection))
			{
				if (cursor == null)
				{
					return null;
				}

				// Only the first row is mapped, and an empty result gives null.
				if (cursor.MoveToFirst())
				{
					return CreateFromCursor(cursor);
				}
				return null;
			}
		}

		protected internal virtual List<FiberGroup> All(Android.Net.Uri uri, string selection)
		{
			var list = new List<FiberGroup>();

			using (IDataCursor cursor = CreateCursor(uri, selection))
			{
				if (cursor == null)
				{
					// A missing cursor gives an empty list rather than null.
					return new List<FiberGroup>();
				}
				while (cursor.MoveToNext())
				{
					list.Add(CreateFromCursor(cursor));
				}
			}
			return list;
		}

		public override FiberGroup CreateFromCursor(IDataCursor cursor)
		{
			var fiberGroup = new FiberGroup();
			fiberGroup.Name = cursor.GetString(cursor.GetColumnIndex("name"));
			fiberGroup.Uid = cursor.GetString(cursor.GetColumnIndex(CommonContract._ID));
			fiberGroup.ProjectUid = cursor.GetString(cursor.GetColumnIndex("project_uid"));
			fiberGroup.LastUpdated = cursor.GetLong(cursor.GetColumnIndex("last_updated"));
			var fiberType = cursor.GetString(cursor.GetColumnIndex("fiber_type"));
			// The stored fiber_type string is turned back into a FiberType with FiberType.ForId,
			// which is the reverse of the Id written by ContentValuesAndroid.
			fiberGroup.FiberType = FiberType.ForId(fiberType);
			fiberGroup.StartFiber = cursor.GetLong(cursor.GetColumnIndex("start_fiber"));
			fiberGroup.FiberCount = cursor.GetLong(cursor.GetColumnIndex("fiber_count"));
			fiberGroup.End1Connector = cursor.GetString(cursor.GetColumnIndex("end_1_connector"));
			fiberGroup.End2Connector = cursor.GetString(cursor.GetColumnIndex("end_2_connector"));
			fiberGroup.End1Name = cursor.GetString(cursor.GetColumnIndex("end_1_name"));
			fiberGroup.End2Name = cursor.GetString(cursor.GetColumnIndex("end_2_name"));
			fiberGroup.MpoPolarity = cursor.GetString(cursor.GetColumnIndex("mpo_polarity"));
			fiberGroup.ConnectionCount = cursor.GetLong(cursor.GetColumnIndex("connection_count"));
			fiberGroup.SpliceCount = cursor.GetLong(cursor.GetColumnIndex("splice_count"));
			fiberGroup.ProgressPass = cursor.GetInt(cursor.GetColumnIndex("progress_passed"));
			fiberGroup.ProgressFail = cursor.GetInt(cursor.GetColumnIndex("progress_failed"));
			fiberGroup.ProgressTotal = cursor.GetInt(cursor.GetColumnIndex("progress_total"));
			// Only the value 1 counts as deleted, and any other stored value reads as false.
			fiberGroup.Deleted = cursor.GetInt(cursor.GetColumnIndex("deleted")) == 1;
			// This line issues its own join query, so mapping a list of n groups makes n more
			// queries.
			fiberGroup.TestSetups = LoadAssociatedTestSetups(fiberGroup);
			return fiberGroup;
		}

		private static string GetFiberGroupIdFromCursor(IDataCursor cursor)
		{
			return cursor.GetString(cursor.GetColumnIndex(CommonContract._ID));
		}

		protected internal virtual IContentValuesAndroid ContentValuesAndroid(FiberGroup fiberGroup)
		{
			// The columns written here mirror those read in CreateFromCursor, so a row written and
			// then read back gives the same field values.
			IContentValuesAndroid values = new ContentValueContainer(new ContentValues());
			values.Put("name", fiberGroup.Name);
			values.Put(CommonContract._ID, fiberGroup.Uid);
			values.Put("project_uid", fiberGroup.ProjectUid);
			values.Put("last_updated", fiberGroup.LastUpdated);
			values.Put("fiber_type", fiberGroup.FiberType.Id);
			values.Put("start_fiber", fiberGroup.StartFiber);
			values.Put("fiber_count", fiberGroup.FiberCount);
			values.Put("end_1_connector", fiberGroup.End1Connector);
			values.Put("end_2_connector", fiberGroup.End2Connector);
			values.Put("end_1_name", fiberGroup.End1Name);
			values.Put("end_2_name", fiberGroup.End2Name);
			values.Put("mpo_polarity", fiberGroup.MpoPolarity);
			values.Put("connection_count", fiberGroup.ConnectionCount);
			values.Put("splice_count", fiberGroup.SpliceCount);
			values.Put("progress_passed", fiberGroup.ProgressPass);
			values.Put("progress_failed", fiberGroup.ProgressFail);
			values.Put("progress_total", fiberGroup.ProgressTotal);
			// Deleted is stored as 1 or 0, which is the form that NotDeleted and CreateFromCursor
			// expect.
			values.Put("deleted", fiberGroup.Deleted ? 1 : 0);
			return values;
		}

		public override IContentValues ContentValues(FiberGroup fiberGroup)
		{
			return ContentValuesAndroid(fiberGroup);
		}

		#region FiberGroupTestSetup

		protected internal virtual IContentValuesAndroid ContentValuesAndroid(IFiberGroupTestSetup fiberGroupTestSetup)
		{
			const string FIBER_GROUP_UID = "fibergroup_uid";
			const string TEST_SETUP_UID = "testsetup_uid";

			IContentValuesAndroid values = new ContentValueContainer(new ContentValues());
			// An Id of zero or less leaves _ID out, so the provider assigns it on insert.
			if (fiberGroupTestSetup.Id > 0)
			{
				values.Put(CommonContract._ID, fiberGroupTestSetup.Id);
			}
			values.Put(FIBER_GROUP_UID, fiberGroupTestSetup.FiberGroupUid);
			values.Put(TEST_SETUP_UID, fiberGroupTestSetup.TestSetupUid);
			return values;
		}

		public IContentValues ContentValues(IFiberGroupTestSetup fiberGroupTestSetup)
		{
			return ContentValuesAndroid(fiberGroupTestSetup);
		}
		#endregion

		/// <summary>
		/// Expands to deleted = 0 and is added to most selections so that rows flagged deleted are
		/// hidden.
		/// </summary>
		protected internal static String NotDeleted = String.Format("{0} = {1}", "deleted", 0);
	}
}
