/*
 * Keeps project rows in the content provider through ProjectContract URIs. It converts each
 * Project to and from ContentValues with a matching set of column names. Reads go through the base
 * class's First and List with a format string and escaped values, and each row is rebuilt by
 * CreateFromCursor. Put, Delete and MarkProjectAsDeleted send a LocalRepositoryChangedMessage on
 * the shared messenger after writing. Deletions are also tracked in a separate table:
 * MarkProjectAsDeleted records a uid, GetProjectsMarkedAsDeleted lists the recorded uids, and
 * RemoveProjectDeletionRecords clears them.
 */
using Android.Content;
using Android.Database;
using System;
using System.Collections.Generic;
using System.Text;
using Gemini.Models;
using Gemini.Services;
using Gemini.DataAccess;
using Gemini.Framework.Helpers;
using Gemini.Content;
using Gemini.Shared;
using GalaSoft.MvvmLight.Messaging;
using AndroidContentValues = Android.Content.ContentValues;

namespace Gemini.Repository
{
	public class ProjectRepository : BaseRepository<Project>, IProjectRepository
	{
		ILogger _logger;

		public ProjectRepository(Context context, ILogger logger, IMessenger messenger) : base(context, messenger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
		/// O'Brien becomes O''Brien; a null value passes through as null.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// A null Uid throws before any write. The project is always written through Update on its
		/// own URI and never through Insert.
		/// </summary>
		public Project Put(Project project)
		{
			if (project.Uid == null)
				throw new System.Exception(string.Format("Project '{0}' has no uuid allocated", project.Name));

			// The container wraps Android ContentValues and is disposed once the update call
			// returns.
			using (var container = ContentValuesAndroid(project))
			{
				_context.ContentResolver.Update(ProjectContract.ContentUriWithProjectId(project.Uid), container.AndroidContentValues, null, null);
			}
			this._messenger.Send(new LocalRepositoryChangedMessage());
			_logger.Debug("[ProjectRepository.Put()] Project with Id {0} updated!", project.Uid);
			return project;
		}

		/// <summary>
		/// Deletes by URI alone without checking Uid, then notifies listeners as Put does.
		/// </summary>
		public void Delete(Project project)
		{
			_context.ContentResolver.Delete(ProjectContract.ContentUriWithProjectId(project.Uid), null, null);
			this._messenger.Send(new LocalRepositoryChangedMessage());
		}

		/// <summary>
		/// The project uid is stored in the _id column, so a lookup by id filters on _ID.
		/// </summary>
		public Project Get(string id)
		{
			return First(ProjectContract.ContentUri(), "{0} = '{1}'", CommonContract._ID, EscapeSql(id));
		}

		public Project GetByName(string name)
		{
			return First(ProjectContract.ContentUri(), "{0} = '{1}'", ProjectContract.NAME, EscapeSql(name));
		}

		public IList<Project> List()
		{
			return List(ProjectContract.ContentUri());
		}

		/// <summary>
		/// Uses &gt;= so that a project whose LAST_UPDATED equals lastSync exactly is still
		/// returned; the number is written unquoted.
		/// </summary>
		public IList<Project> FindAllModifiedAfter(long lastSync)
		{
			return List(ProjectContract.ContentUri(), "{0} >= {1}", CommonContract.LAST_UPDATED, lastSync);
		}

		/// <summary>
		/// A null or whitespace name returns an empty list without querying. Otherwise the search
		/// text is lower-cased and wrapped in wildcards, so "Fib" becomes name LIKE '%fib%'.
		/// </summary>
		public IList<Project> FilterByName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				return new List<Project>();

			return this.List(ProjectContract.ContentUri(), "{0} LIKE '%{1}%'", ProjectContract.NAME, EscapeSql(name.ToLower()));
		}

		/// <summary>
		/// query must be non-null because its Length is read first. An empty query gives a null
		/// selection, which matches every project row.
		/// </summary>
		public IDataCursor FilterNameCursor(string query)
		{
			string selection = query.Length < 1 ? null : string.Format("lower({0}) like '%{1}%'", ProjectContract.NAME, EscapeSql(query.ToLower()));
			return CreateBackgroundCursor(selection);
		}

		/// <summary>
		/// LoadInBackground runs the query synchronously on the calling thread and returns the
		/// provider's cursor, which is wrapped in a DataCursor.
		/// </summary>
		private IDataCursor CreateBackgroundCursor(string selection)
		{
			var loader = new CursorLoader(this._context, ProjectContract.ContentUri(), null, selection, null, null);
			return new DataCursor(loader.LoadInBackground());
		}

		/// <summary>
		/// Reads the same columns that ContentValuesAndroid writes; LOCAL is stored as an int and
		/// only the value 1 maps to true.
		/// </summary>
		public override Project CreateFromCursor(IDataCursor cursor)
		{
			return new Project
			{
				Name = cursor.GetString(cursor.GetColumnIndex(ProjectContract.NAME)),
				Uid = cursor.GetString(cursor.GetColumnIndex(CommonContract._ID)),
				LastUpdated = cursor.GetLong(cursor.GetColumnIndex(CommonContract.LAST_UPDATED)),
				Local = cursor.GetInt(cursor.GetColumnIndex(ProjectContract.LOCAL)) == 1,
				LastSyncUpTime = cursor.GetLong(cursor.GetColumnIndex(ProjectContract.LAST_SYNC_UP_TIME)),
				LastSyncDownTime = cursor.GetLong(cursor.GetColumnIndex(ProjectContract.LAST_SYNC_DOWN_TIME)),
				ProgressPass = cursor.GetInt(cursor.GetColumnIndex(ProjectContract.PROGRESS_PASSED)),
				ProgressFail = cursor.GetInt(cursor.GetColumnIndex(ProjectContract.PROGRESS_FAILED)),
				ProgressTotal = cursor.GetInt(cursor.GetColumnIndex(ProjectContract.PROGRESS_TOTAL))
			};
		}

		/// <summary>
		/// The uid goes into _ID and Local becomes 1 or 0. The returned container is disposable,
		/// and Put disposes it after use.
		/// </summary>
		protected internal virtual IContentValuesAndroid ContentValuesAndroid(Project project)
		{
            IContentValuesAndroid container = new ContentValueContainer (new AndroidContentValues ());
			container.Put(CommonContract._ID, project.Uid);
			container.Put(ProjectContract.NAME, project.Name);
			container.Put(CommonContract.LAST_UPDATED, project.LastUpdated);
			container.Put(ProjectContract.LOCAL, project.Local ? 1 : 0);
			container.Put(ProjectContract.LAST_SYNC_UP_TIME, project.LastSyncUpTime);
			container.Put(ProjectContract.LAST_SYNC_DOWN_TIME, project.LastSyncDownTime);
			container.Put(ProjectContract.PROGRESS_PASSED, project.ProgressPass);
			container.Put(ProjectContract.PROGRESS_FAILED, project.ProgressFail);
			container.Put(ProjectContract.PROGRESS_TOTAL, project.ProgressTotal);
			return container;
		}

		public override IContentValues ContentValues(Project project)
		{
			return this.ContentValuesAndroid(project);
		}

		/// <summary>
		/// Records the deletion in the deleted-projects table rather than removing the project row;
		/// Delete never calls this.
		/// </summary>
		public void MarkProjectAsDeleted(Project project)
		{
			using (var values = new AndroidContentValues())
			{
				values.Put(CommonContract._ID, project.Uid);
				_context.ContentResolver.Update(DeletedProjectsContract.ContentUri(project.Uid), values, null, null);
			}
			this._messenger.Send(new LocalRepositoryChangedMessage());
		}

		/// <summary>
		/// A null cursor yields an empty list. The finally block closes the cursor even if reading
		/// a row throws.
		/// </summary>
		public IList<string> GetProjectsMarkedAsDeleted()
		{
			ICursor cursor = null;
			var uids = new List<string>();
			try
			{
				cursor = this._context.ContentResolver.Query(DeletedProjectsContract.ContentUri(), null, null, null, null);
				if (cursor == null)
					return uids;
				
				while (cursor.MoveToNext())
					uids.Add(cursor.GetString(cursor.GetColumnIndex(CommonContract._ID)));
			}
			finally
			{
				if (cursor != null)
					CursorHelper.CloseAndDisposeCursor(cursor);
			}
			return uids;
		}

		/// Remove any record of deletion
		public void RemoveProjectDeletionRecords(IEnumerable<string> ids)
		{
			if (ids == null)
				return;
			foreach (var id in ids)
				_context.ContentResolver.Delete(DeletedProjectsContract.ContentUri(id), null, null);
		}

		/// <summary>
		/// Queries with no filter; a non-null first row means at least one project exists.
		/// </summary>
		public bool AnyExist()
		{
			return First(ProjectContract.ContentUri()) != null;
		}
	}
}
