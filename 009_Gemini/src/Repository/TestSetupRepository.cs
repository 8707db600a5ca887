/*
 * Persists test setups keyed by their string Uid through the content resolver, and answers queries
 * by type, limit, name, local and archived flags. Reads go through the protected List(selection)
 * and First(selection) helpers into CreateFromCursor, which reverses ContentValuesAndroid: flags
 * are stored as 1 or 0, enumerations as their Id strings, and a missing loop size as -1. Save only
 * updates rows and sends a change message per setup, while the batch deletes send one message
 * after all rows are removed. ClearLossOrlTestLimitIds combines the limit query and Save to detach
 * a limit id from every setup that names it.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Gemini.Content;
using Gemini.DataAccess;
using Gemini.Models;
using Gemini.Models.Constants;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Shared;
using Xamarin.Forms;
using Logger = LANLADOR.Foundation.Common.Logger;

namespace Gemini.Repository
{

    public class TestSetupRepository : BaseRepository<TestSetup>, ITestSetupRepository
    {
        public TestSetupRepository(Context _context, IMessenger messenger) : base(_context, messenger) {}

        /// <summary>
        /// Requires a Uid and only calls Update on the row for that Uid, never Insert.
        /// </summary>
        public void Save(TestSetup testSetup, bool promptForMitetoCopy = true)
        {
            if(testSetup.Uid == null)
                throw new ArgumentException(String.Format("TestSetup '{0}' has no uuid allocated", testSetup.Name));

            _context.ContentResolver.Update(
                TestSetupContract.ContentUriWithTestSetupId(testSetup.Uid), ContentValuesAndroid(testSetup).AndroidContentValues, null, null);

            // With the default true, the plain message is sent; with false, false and this
            // repository are passed into the message constructor instead.
            if (promptForMitetoCopy)
            {
                _messenger.Send(new LocalRepositoryChangedMessage());
            }
            else
            {
                _messenger.Send(new LocalRepositoryChangedMessage(false, this));
            }
        }



        /// <summary>
        /// A null sequence is ignored. Each setup is saved in turn and sends its own message; the
        /// first one without a Uid throws, leaving earlier ones saved.
        /// </summary>
        public void Save(IEnumerable<TestSetup> testSetups, bool promptForMitetoCopy = true)
        {
            if(testSetups == null)
                return;
            foreach (TestSetup ts in testSetups)
            {
                this.Save(ts, promptForMitetoCopy);
            }
        }

        public TestSetup Get(String uid)
        {
            // A uid such as a'b becomes the literal 'a''b', so the quote cannot end the string
            // early.
            string selection = string.Format("{0} = '{1}'", CommonContract._ID, uid?.Replace("'", "''"));
            return First(selection);
        } 

        public IList<TestSetup> ListAll()
        {
            // A null selection places no filter, so every setup is returned.
            return List(null) ?? new List<TestSetup>();
        }

        public IList<TestSetup> ListLocal()
        {
            // Matches the 1 that ContentValuesAndroid stores for a local setup.
            return List(string.Format("{0} = {1}", TestSetupContract.LOCAL, 1));
        }

        public IList<TestSetup> ListArchived(long lastSyncTime)
        {
            return new List<TestSetup>();
        }

        public IList<TestSetup> List(TestType testType, FiberType fiberType)
        {
            // Filters on TYPE and FIBER_MODE by id and keeps only rows stored with ARCHIVED 0.
            // With ids A and B, the selection reads TYPE = 'A' AND FIBER_MODE = 'B' AND ARCHIVED =
            // 0, using the real column names.
            return List(string.Format("{0} = '{1}' AND {2} = '{3}' AND {4} = 0", TestSetupContract.TYPE, testType.Id, TestSetupContract.FIBER_MODE, fiberType.Mode.Id, TestSetupContract.ARCHIVED));
        }


        /// <summary>
        /// Matches LIMIT_ID against the loss id and ORL_TEST_LIMIT_ID against the ORL id.
        /// </summary>
        public IList<TestSetup> List(string lossLimitUuid, string orlLimitUuid)
        {
            return List(string.Format("{0} = '{1}' OR {2} = '{3}'", TestSetupContract.LIMIT_ID, lossLimitUuid?.Replace("'", "''"), TestSetupContract.ORL_TEST_LIMIT_ID, orlLimitUuid?.Replace("'", "''")));
        }

        /// <summary>
        /// Central query helper for the public lists; it never returns null.
        /// </summary>
        protected internal virtual IList<TestSetup> List(string selection)
        {
            return List(TestSetupContract.ContentUri(), selection) ?? new List<TestSetup>();
        }

        /// <summary>
        /// Null input is ignored. One change message follows all the deletes, however many there
        /// were, and it is sent even for an empty sequence.
        /// </summary>
        public void Delete(IEnumerable<TestSetup> testSetups)
        {
            if (testSetups == null)
                return;
            foreach (var ts in testSetups)
            {
                Delete(ts);
            }
            _messenger.Send(new LocalRepositoryChangedMessage());
        }

        /// <summary>
        /// Same as the overload above, but keyed by raw ids.
        /// </summary>
        public void Delete(IEnumerable<string> testSetupsIds)
        {
            if (testSetupsIds == null)
                return;
            foreach (var ts in testSetupsIds)
            {
                Delete(ts);
            }
            _messenger.Send(new LocalRepositoryChangedMessage());
        }

        /// <summary>
        /// Private single-row delete; it sends no message and leaves that to the batch callers.
        /// </summary>
        private void Delete(TestSetup testSetup)
        {
            _context.ContentResolver.Delete(TestSetupContract.ContentUriWithTestSetupId(testSetup.Uid), null, null);
        }

        private void Delete(string testSetupId)
        {
            _context.ContentResolver.Delete(TestSetupContract.ContentUriWithTestSetupId(testSetupId), null, null);
        }

        private TestSetup First(string selection)
        {
            return First(TestSetupContract.ContentUri(), selection);
        }

        /// <summary>
        /// Returns a live cursor of unarchived setups. A non-empty name adds a case-insensitive
        /// substring match by lowering both the column and the text, so "Ab" becomes lower(NAME)
        /// like '%ab%'. The name must not be null.
        /// </summary>
        public IDataCursor FilterNameUnarchived(String name)
        {
            string selection = string.Format("{0} = 0", TestSetupContract.ARCHIVED);
            if (name.Length > 0)
                selection += String.Format(" AND lower({0}) like '%{1}%'", TestSetupContract.NAME, name.ToLower().Replace("'", "''"));
            return CreateBackgroundCursor(selection);
        }

        /// <summary>
        /// Blank or whitespace queries return an empty list rather than every row; only the query
        /// is lowered, and the column is compared as stored.
        /// </summary>
        public IList<TestSetup> FilterByName(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return new List<TestSetup>();
            }
            return List(TestSetupContract.ContentUri(), "{0} LIKE '%{1}%'", TestSetupContract.NAME, query.ToLower().Replace("'", "''"));
        }

        /// <summary>
        /// Passes no selection arguments or sort order; LoadInBackground is called directly, so the
        /// query runs on the calling thread.
        /// </summary>
        protected internal virtual IDataCursor CreateBackgroundCursor(string selection)
        {
            CursorLoader loader = new CursorLoader(_context, TestSetupContract.ContentUri(), null, selection, null, null);
            return new DataCursor(loader.LoadInBackground());
        }

        /// <summary>
        /// Builds a TestSetup from the current row. Optional enumerations are parsed only when
        /// their text is non-empty, so blank columns leave those properties at their defaults.
        /// </summary>
        public override TestSetup CreateFromCursor(IDataCursor cursor)
        {
            TestSetup ts = new TestSetup();
            ts.Uid = cursor.GetString(cursor.GetColumnIndex(CommonContract._ID));
            ts.LastUpdated = cursor.GetLong(cursor.GetColumnIndex(CommonContract.LAST_UPDATED));
            ts.Local = cursor.GetInt(cursor.GetColumnIndex(TestSetupContract.LOCAL)) == 1;
            ts.Name = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.NAME));
            ts.Description = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.DESCRIPTION));
            var fiberMode = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.FIBER_MODE));
            if(!String.IsNullOrEmpty(fiberMode))
                ts.FiberMode = FiberMode.ForId(fiberMode);
            var testType = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.TYPE));
            // TYPE is parsed even when empty, unlike the guarded enumerations.
            ts.Type = TestType.ForId(testType);
            var efiRule = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.EFI_RULE));
            if (!string.IsNullOrEmpty(efiRule))
            {
                ts.EfiRule = EfiStandard.ForId(efiRule);
            }
            ts.LimitId = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.LIMIT_ID));
            string direction = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.DIRECTION));
            if (!string.IsNullOrEmpty(direction))
                ts.Direction = Direction.ForId(direction);
            string efiEnds = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.EFI_ENDS));
            if (!string.IsNullOrEmpty(efiEnds))
                ts.EfiEnds = EfiEnd.ForId(efiEnds);
            var testmethod = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.TEST_METHOD));
            if (!string.IsNullOrEmpty(testmethod))
                ts.TestMethod = TestMethod.ForId(testmethod);
            // -1 is what ContentValuesAndroid writes for a null LoopSize, so it maps back to
            // leaving LoopSize unset, while a stored 50 stays 50.
            var loopSize = cursor.GetLong(cursor.GetColumnIndex(TestSetupContract.LOOP_SIZE));
            if (loopSize != -1L)
                ts.LoopSize = loopSize;
            var pairMode = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.PAIR_MODE));
            if (!string.IsNullOrEmpty(pairMode))
                ts.PairMode = PairMode.ForId(pairMode);
            ts.Archived = cursor.GetInt(cursor.GetColumnIndex(TestSetupContract.ARCHIVED)) == 1;
            ts.RunORLTest = cursor.GetInt(cursor.GetColumnIndex(TestSetupContract.RUN_ORL_TEST)) == 1;
            ts.OrlLimitId = cursor.GetString(cursor.GetColumnIndex(TestSetupContract.ORL_TEST_LIMIT_ID));
            ts.RunOLTSTest = cursor.GetInt(cursor.GetColumnIndex(TestSetupContract.RUN_OLTS_TEST)) == 1;

            return ts;
        }

        /// <summary>
        /// Flattens a TestSetup into columns: booleans as 1 or 0, each enumeration as its Id or
        /// null, and a null LoopSize as -1. Type must be set, because Type.Id is read directly.
        /// </summary>
        protected internal virtual IContentValuesAndroid ContentValuesAndroid(TestSetup testSetup)
        {
            if (testSetup == null)
                throw new ArgumentNullException("testSetup");
            ContentValueContainer cvc = new ContentValueContainer(new ContentValues());
            cvc.Put(CommonContract._ID, testSetup.Uid);
            cvc.Put(CommonContract.LAST_UPDATED, testSetup.LastUpdated);
            cvc.Put(TestSetupContract.LOCAL, testSetup.Local ? 1 : 0);
            cvc.Put(TestSetupContract.NAME, testSetup.Name);
            cvc.Put(TestSetupContract.DESCRIPTION, testSetup.Description);
            cvc.Put(TestSetupContract.FIBER_MODE, testSetup.FiberMode==null?null:testSetup.FiberMode.Id);
            cvc.Put(TestSetupContract.TYPE, testSetup.Type.Id);
            cvc.Put(TestSetupContract.EFI_RULE, testSetup.EfiRule==null?null:testSetup.EfiRule.Id);
            cvc.Put(TestSetupContract.LIMIT_ID, testSetup.LimitId);
            cvc.Put(TestSetupContract.DIRECTION, testSetup.Direction==null?null:testSetup.Direction.Id);
            cvc.Put(TestSetupContract.EFI_ENDS, testSetup.EfiEnds==null?null:testSetup.EfiEnds.Id);
            cvc.Put(TestSetupContract.TEST_METHOD, testSetup.TestMethod==null?null:testSetup.TestMethod.Id);
            cvc.Put(TestSetupContract.LOOP_SIZE, testSetup.LoopSize ?? -1);
            cvc.Put(TestSetupContract.PAIR_MODE, testSetup.PairMode==null?null:testSetup.PairMode.Id);
            cvc.Put(TestSetupContract.RUN_OLTS_TEST, testSetup.RunOLTSTest ? 1 : 0);
            cvc.Put(TestSetupContract.RUN_ORL_TEST, testSetup.RunORLTest ? 1 : 0);
            cvc.Put(TestSetupContract.ORL_TEST_LIMIT_ID, testSetup.OrlLimitId);
            cvc.Put(TestSetupContract.ARCHIVED, testSetup.Archived?1:0);
            return cvc;
        }

        /// <summary>
        /// Builds the same columns as ContentValuesAndroid but without the null check; keep the two
        /// in step.
        /// </summary>
        public override IContentValues ContentValues(TestSetup testSetup)
        {
            ContentValueContainer cvc = new ContentValueContainer(new ContentValues());
            cvc.Put(CommonContract._ID, testSetup.Uid);
            cvc.Put(CommonContract.LAST_UPDATED, testSetup.LastUpdated);
            cvc.Put(TestSetupContract.LOCAL, testSetup.Local ? 1 : 0);
            cvc.Put(TestSetupContract.NAME, testSetup.Name);
            cvc.Put(TestSetupContract.DESCRIPTION, testSetup.Description);
            cvc.Put(TestSetupContract.FIBER_MODE, testSetup.FiberMode==null?null:testSetup.FiberMode.Id);
            cvc.Put(TestSetupContract.TYPE, testSetup.Type.Id);
            cvc.Put(TestSetupContract.EFI_RULE, testSetup.EfiRule==null?null:testSetup.EfiRule.Id);
            cvc.Put(TestSetupContract.LIMIT_ID, testSetup.LimitId);
            cvc.Put(TestSetupContract.DIRECTION, testSetup.Direction==null?null:testSetup.Direction.Id);
            cvc.Put(TestSetupContract.EFI_ENDS, testSetup.EfiEnds==null?null:testSetup.EfiEnds.Id);
            cvc.Put(TestSetupContract.TEST_METHOD, testSetup.TestMethod==null?null:testSetup.TestMethod.Id);
            cvc.Put(TestSetupContract.LOOP_SIZE, testSetup.LoopSize ?? -1);
            cvc.Put(TestSetupContract.PAIR_MODE, testSetup.PairMode==null?null:testSetup.PairMode.Id);
            cvc.Put(TestSetupContract.RUN_OLTS_TEST, testSetup.RunOLTSTest ? 1 : 0);
            cvc.Put(TestSetupContract.RUN_ORL_TEST, testSetup.RunORLTest ? 1 : 0);
            cvc.Put(TestSetupContract.ORL_TEST_LIMIT_ID, testSetup.OrlLimitId);
            cvc.Put(TestSetupContract.ARCHIVED, testSetup.Archived?1:0);
            return cvc;
        }

        public bool AnyExist()
        {
            // First with no selection, so the result is true as soon as any row exists.
            return First(TestSetupContract.ContentUri()) != null;
        }

        /// <summary>
        /// Finds setups naming limitId in either limit column, clears only the fields that match,
        /// and saves each one, which sends a message per setup. A setup with LimitId x and
        /// OrlLimitId y, called with x, ends with LimitId null and OrlLimitId y.
        /// </summary>
        public void ClearLossOrlTestLimitIds(string limitId)
        {
            foreach (var ts in List(limitId, limitId))
            {
                if(ts.LimitId == limitId)
                    ts.LimitId = null;
                if(ts.OrlLimitId == limitId)
                    ts.OrlLimitId = null;
                Save(ts);
            }
        }
    }
}
