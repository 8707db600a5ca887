/*
 * Stores Reference records, one per fiber of a fiber group, through ReferenceContract URIs on the
 * ContentResolver. Save inserts when _Id is 0 and takes the new row id from the URI the provider
 * returns; otherwise it updates the existing row. The Data payload is serialized to JSON by
 * ContentValuesAndroid and parsed back in CreateFromCursor. Lookups filter by fiber group,
 * project, fiber or LAST_UPDATED through the base class's First and List. Save and the bulk
 * deletes send a LocalRepositoryChangedMessage afterwards.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Net;
using Gemini.Content;
using Gemini.DataAccess;
using Gemini.Models;
using Gemini.Shared;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using AndroidContentValues = Android.Content.ContentValues;

namespace Gemini.Repository
{
	public class ReferenceRepository : BaseRepository<Reference>, IReferenceRepository
	{
		public ReferenceRepository(Context _context, IMessenger messenger) : base(_context, messenger)
		{

		}

		/// <summary>
		/// Doubles single quotes so uid values can be placed inside quoted literals in the
		/// selection strings below; null stays null.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// For a new reference, an inserted row whose URI ends in /17 gives _Id 17, so the next
		/// Save on the same object updates that row. A non-numeric last segment makes
		/// Convert.ToInt64 throw.
		/// </summary>
		public void Save(Reference reference, bool updatedClientSide)
		{
			using (var container = this.ContentValuesAndroid(reference))
			{
				if (reference._Id == 0)
				{
					var uri = _context.ContentResolver.Insert(ReferenceContract.ContentUri(), container.AndroidContentValues);
					reference._Id = Convert.ToInt64(uri.LastPathSegment);
				}
				else _context.ContentResolver.Update(ReferenceContract.ContentUriWithReferenceId(reference._Id), container.AndroidContentValues, null, null);
			}
			this._messenger.Send(new LocalRepositoryChangedMessage());
		}

		public IList<Reference> ListAll()
		{
			return List(ReferenceContract.ContentUri());
		}

		public IList<Reference> FindByFiberGroup(FiberGroup fiberGroup)
		{
			return List(ReferenceContract.ContentUri(), "{0} = '{1}'", ReferenceContract.FIBERGROUP_UID, EscapeSql(fiberGroup.Uid));
		}

		/// <summary>
		/// When _context is null the lookup is skipped and a new Reference is always built. The new
		/// object is not saved here; a later Save inserts it while its _Id is still 0.
		/// </summary>
		public Reference FindByFiberGroupAndFiberOrCreate(FiberGroup fiberGroup, long fiber)
		{
			var result = this._context != null ? this.FindByFiberGroupAndFiber(fiberGroup.Uid, fiber) : null;
			if (result == null)
			{
				result = new Reference();
				result.FiberGroupUid = fiberGroup.Uid;
				result.ProjectUid = fiberGroup.ProjectUid;
				result.Fiber = fiber;
			}
			return result;
		}

		/// <summary>
		/// The uid is quoted and escaped while the fiber number is compared unquoted, so fiber 3
		/// gives "... AND fiber = 3".
		/// </summary>
		public Reference FindByFiberGroupAndFiber(string fiberGroupUid, long fiber)
		{
			return First(ReferenceContract.ContentUri(), "{0} = '{1}' AND {2} = {3}", ReferenceContract.FIBERGROUP_UID, EscapeSql(fiberGroupUid), ReferenceContract.FIBER, fiber);
		}

		public IList<Reference> FindByProject(Project project)
		{
			return List(ReferenceContract.ContentUri(), "{0} = '{1}'", ReferenceContract.PROJECT_UID, EscapeSql(project.Uid));
		}

		/// <summary>
		/// Passes the uid as a ? selection argument instead of escaping it, and orders rows by the
		/// FIBER column in ascending order.
		/// </summary>
		public IDataCursor CursorForFiberGroup(FiberGroup fiberGroup)
		{
			var loader = new CursorLoader(_context, ReferenceContract.ContentUri(), null, string.Format("{0} = ?", ReferenceContract.FIBERGROUP_UID), new string[] { fiberGroup.Uid }, ReferenceContract.FIBER);
			return new DataCursor(loader.LoadInBackground());
		}

		/// <summary>
		/// Limits the results to one project and uses &gt;= so that rows updated exactly at
		/// lastSync are included.
		/// </summary>
		public IList<Reference> FindModifiedAfter(Project project, long lastSync)
		{
			return List(ReferenceContract.ContentUri(), "{0} = '{1}' AND {2} >= {3}", ReferenceContract.PROJECT_UID, EscapeSql(project.Uid), CommonContract.LAST_UPDATED, lastSync);
		}

		/// <summary>
		/// Removes every reference of the project in a single parameterized delete; the message is
		/// sent whether or not any rows matched.
		/// </summary>
		public void DeleteAllForProject(string projectUid)
		{
			_context.ContentResolver.Delete(ReferenceContract.ContentUri(), string.Format("{0} = ?", ReferenceContract.PROJECT_UID), new string[] { projectUid });
			this._messenger.Send(new LocalRepositoryChangedMessage());
		}

		public void DeleteAllForFiberGroup(string fiberGroupUid)
		{
			_context.ContentResolver.Delete(ReferenceContract.ContentUri(), string.Format("{0} = ?", ReferenceContract.FIBERGROUP_UID), new string[] { fiberGroupUid });
			this._messenger.Send(new LocalRepositoryChangedMessage());
		}

		public override Reference CreateFromCursor(IDataCursor cursor)
		{
			var reference = new Reference
			{
				_Id = cursor.GetLong(cursor.GetColumnIndex(CommonContract._ID)),
				ProjectUid = cursor.GetString(cursor.GetColumnIndex(ReferenceContract.PROJECT_UID)),
				FiberGroupUid = cursor.GetString(cursor.GetColumnIndex(ReferenceContract.FIBERGROUP_UID)),
				Fiber = cursor.GetLong(cursor.GetColumnIndex(ReferenceContract.FIBER)),
				LastUpdated = cursor.GetLong(cursor.GetColumnIndex(CommonContract.LAST_UPDATED))
			};
			var data = cursor.GetString(cursor.GetColumnIndex(ReferenceContract.DATA));
			// The data column holds the JSON written by ContentValuesAndroid; when Data was null
			// on save the column is null, and the empty ReferenceData made by the constructor is kept.
			if (data != null)
				reference.Data = JsonConvert.DeserializeObject<ReferenceData>(data);
			return reference;
		}

        /// <summary>
        /// _ID is only written when it is positive, so an insert leaves it out for the provider to
        /// assign while an update keeps the existing id. A null Data writes a null column.
        /// </summary>
        protected internal virtual IContentValuesAndroid ContentValuesAndroid(Reference reference)
		{
			string data = null;
			if (reference.Data != null)
			{
				data = JsonConvert.SerializeObject(reference.Data);
			}
            IContentValuesAndroid container = new ContentValueContainer (new AndroidContentValues ());
			if (reference._Id > 0)
				container.Put (CommonContract._ID, reference._Id);
			container.Put(ReferenceContract.PROJECT_UID, reference.ProjectUid);
			container.Put(ReferenceContract.FIBERGROUP_UID, reference.FiberGroupUid);
			container.Put(ReferenceContract.FIBER, reference.Fiber);
			container.Put(CommonContract.LAST_UPDATED, reference.LastUpdated);
			container.Put(ReferenceContract.DATA, data);
			return container;
		}

		/// <summary>
		/// Returns the same container as ContentValuesAndroid, typed as the base class's
		/// IContentValues.
		/// </summary>
		public override IContentValues ContentValues(Reference reference)
		{
			return this.ContentValuesAndroid(reference);
		}
	}
}
