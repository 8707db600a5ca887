/*
 * Shows the details of one stored test setup as bindable strings and flags. Init only records the
 * setup id, and the OLTS subclass also clears its fields there. GetData must follow Init to fetch
 * the setup from the repository and copy its values into the properties through the overridable
 * AsignValues. The OLTS subclass adds direction, method, loop size, run flags and limit names,
 * looking up limit names in a second repository by the ids the setup stores. Every setter compares
 * with the current value first, so notifications are raised only on real changes.
 */
using System;
using GalaSoft.MvvmLight;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Repository;

namespace Gemini.ViewModels
{
    public abstract class TestSetupDetailsViewModelBase : ViewModelBase, ITestSetupDetailsViewModel
    {
		private string _testSetupUId;
		private readonly ITestSetupRepository _testSetupRepository;
		private string _testName;
	    private string _fiberMode;
	    private string _testType;
		private TestSetup _testSetup;

        protected TestSetupDetailsViewModelBase(ITestSetupRepository testSetupRepository)
        {
		    _testSetupRepository = testSetupRepository;
        }

        public string TestName
        {
            get { return _testName; }
	        set
	        {
		        // Ordinal comparison treats null and empty as different, so setting "" over null
		        // still raises a change.
		        if (string.Equals(_testName, value, StringComparison.Ordinal)) return;
		        _testName = value;
		        RaisePropertyChanged("TestName");
	        }
        }

		public string FiberMode
		{
			get { return _fiberMode; }
			set
			{
				if (string.Equals(_fiberMode, value, StringComparison.Ordinal)) return;
				_fiberMode = value;
				RaisePropertyChanged("FiberMode");
			}
		}

		public string TestType
		{
			get { return _testType; }
			set
			{
				if (string.Equals(_testType, value, StringComparison.Ordinal)) return;
				_testType = value;
				RaisePropertyChanged("TestType");
			}
		}

		protected TestSetup TestSetup
		{
			get { return _testSetup; }
			set
			{
				if (Equals(_testSetup, value))
				{
					return;
				}
				_testSetup = value;
				RaisePropertyChanged("TestSetup");
			}
		}

        /// <summary>
        /// Only stores the id; nothing is read until GetData, so calling GetData before Init
        /// queries with a null id.
        /// </summary>
        public virtual void Init(string testSetupId)
        {
			_testSetupUId = testSetupId;
        }

		/// <summary>
		/// Each call re-reads the setup from the repository and reassigns every property through
		/// AsignValues.
		/// </summary>
		public void GetData()
		{
			TestSetup = _testSetupRepository.Get(_testSetupUId);
            AsignValues();
		}

        /// <summary>
        /// A null setup leaves TestName, FiberMode and TestType as they were. A missing fiber mode
        /// or type becomes an empty string.
        /// </summary>
        protected virtual void AsignValues()
        {
            if (TestSetup != null)
            {
                TestName = TestSetup.Name;
                FiberMode = TestSetup.FiberMode != null ? TestSetup.FiberMode.Text : string.Empty;
                TestType = TestSetup.Type != null ? TestSetup.Type.Text : string.Empty;
            }
        }
    }

    public class TestSetupDetailsViewModelOlts:TestSetupDetailsViewModelBase
    {
        private readonly ILimitRepository _limitRepository;
	    private string _testLimit;
	    private string _testDescription;
	    private string _testDirection;
	    private string _testMethod;
	    private string _loopSize;
	    private bool _useOrl;
	    private string _orlTestLimit;
	    private bool _runOltsTest;

        public TestSetupDetailsViewModelOlts(ITestSetupRepository testSetupRepository,
            ILimitRepository limitRepository):base(testSetupRepository)
        {
            _limitRepository = limitRepository;
        }

        #region IOLTS Properties

        public string TestLimit
        {
            get { return _testLimit; }
	        set
	        {
		        if (string.Equals(_testLimit, value, StringComparison.Ordinal)) return;
		        _testLimit = value;
		        RaisePropertyChanged("TestLimit");
	        }
        }

        public string TestDescription
        {
            get { return _testDescription; }
	        set
	        {
		        if (string.Equals(_testDescription, value, StringComparison.Ordinal)) return;
		        _testDescription = value;
		        RaisePropertyChanged("TestDescription");
	        }
        }

        public string TestDirection
        {
            get { return _testDirection; }
	        set
	        {
		        if (string.Equals(_testDirection, value, StringComparison.Ordinal)) return;
		        _testDirection = value;
		        RaisePropertyChanged("TestDirection");
	        }
        }

        public string TestMethod
        {
            get { return _testMethod; }
	        set
	        {
		        if (string.Equals(_testMethod, value, StringComparison.Ordinal)) return;
		        _testMethod = value;
		        RaisePropertyChanged("TestMethod");
	        }
        }

        public string LoopSize
        {
            get { return _loopSize; }
	        set
	        {
		        if (string.Equals(_loopSize, value, StringComparison.Ordinal)) return;
		        _loopSize = value;
		        RaisePropertyChanged("LoopSize");
	        }
        }

        public bool RunORLTest
        {
            get { return _useOrl; }
	        set
	        {
                if (_useOrl == value) return;
		        _useOrl = value;
		        RaisePropertyChanged("RunORLTest");
	        }
        }

        public string OrlTestLimit
        {
            get { return _orlTestLimit; }
	        set
	        {
		        if (string.Equals(_orlTestLimit, value, StringComparison.Ordinal)) return;
		        _orlTestLimit = value;
		        RaisePropertyChanged("OrlTestLimit");
	        }
        }

        public bool RunOLTSTest
        {
            get { return _runOltsTest; }
	        set
	        {
		        if (_runOltsTest == value) return;
		        _runOltsTest = value;
		        RaisePropertyChanged("RunOLTSTest");
	        }
        }
        #endregion

        private void ClearFields()
        {
            TestLimit = string.Empty;

            OrlTestLimit = string.Empty;

            TestDescription = string.Empty;

            TestDirection = string.Empty;

            TestMethod = string.Empty;

            LoopSize = string.Empty;

            RunORLTest = false;

            RunOLTSTest = false;
        }

        /// <summary>
        /// Clearing here matters for the two limit names, because AsignValues leaves them untouched
        /// when the setup has no limit id. Without this step, a reused view model would keep the
        /// previous setup's limit names.
        /// </summary>
        public override void Init(string testSetupId)
        {
            base.Init(testSetupId);
            ClearFields();
        }

        protected override void AsignValues()
        {
            base.AsignValues();
            // In this case the base fields keep their old values, and only the OLTS fields are
            // blanked.
            if (TestSetup == null)
            {
                ClearFields();
                return;
            }

            TestDescription = TestSetup.Description;

            TestDirection = TestSetup.Direction != null ? TestSetup.Direction.Text : string.Empty;

            // Unlike direction, a missing test method shows the NONE method's text instead of an
            // empty string.
            TestMethod = TestSetup.TestMethod != null ? TestSetup.TestMethod.Text : Gemini.Models.Constants.TestMethod.NONE.Text;

            // Formats whatever LoopSize holds with its default string form; for example, a value
            // of 2 becomes "2".
            LoopSize = string.Format("{0}", TestSetup.LoopSize);

            RunORLTest = TestSetup.RunORLTest;

            RunOLTSTest = TestSetup.RunOLTSTest;

            // A null or empty limit id skips the lookup and leaves TestLimit as it was. An id with
            // no matching limit gives an empty name. The ORL limit below follows the same rule.
            if (!string.IsNullOrEmpty(TestSetup.LimitId))
            {
                Limit lim = _limitRepository.Get(TestSetup.LimitId);

                TestLimit = lim != null ? lim.Name : string.Empty;
            }

            if (!string.IsNullOrEmpty(TestSetup.OrlLimitId))
            {
                Limit lim = _limitRepository.Get(TestSetup.OrlLimitId);

                OrlTestLimit = lim != null ? lim.Name : string.Empty;
            }
        }
    }
}
