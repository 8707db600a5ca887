/*
 * Event argument types for the life of a test run: its start with project, fiber group, fiber
 * range, engine and polarity, its progress per fiber, its finish with results, cancellation,
 * engine state changes and pass or fail completion. Each type takes its values in its constructor.
 * Only TestCompletedEventArgs lets handlers change them afterwards.
 */
using System;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Olts;

namespace Gemini.Shared
{
    public class TestBeganEventArgs : EventArgs
    {
        public TestBeganEventArgs(string projectUid, string projectName, string fiberGroupName, string message,
            int fiberGroupUid, int initialFiber, int endFiber, int engineIndex, MpoPolarity polarity)
        {
            ProjectUid = projectUid;
            ProjectName = projectName;
            FiberGroupName = fiberGroupName;
            Message = message;
            FiberGroupUid = fiberGroupUid;
            InitialFiber = initialFiber;
            EndFiber = endFiber;
            EngineIndex = engineIndex;
            Polarity = polarity;
        }

        public string ProjectUid { get; private set; }
        public string ProjectName { get; private set; }
        public string FiberGroupName { get; private set; }
        public string Message { get; private set; }
        public int FiberGroupUid { get; private set; }

        /// <summary>
        /// EndFiber minus InitialFiber plus one; for fibers 1 to 12 this gives 12, so the end fiber is
        /// counted.
        /// </summary>
        public Int32 TotalFibers
        {
            get { return this.EndFiber - this.InitialFiber + 1; }
        }

        public int InitialFiber { get; private set; }

        public int EndFiber { get; private set; }

        public int EngineIndex { get; private set; }

        public MpoPolarity Polarity { get; private set; }
    }

    public class TestInProgressEventArgs : EventArgs
    {
        /// <summary>
        /// AllResults refers to the same list instance that was passed in, so later changes to that
        /// list are visible through it.
        /// </summary>
        public TestInProgressEventArgs(int fiber, int endFiber, string message, System.Collections.Generic.List<Result> allResults)
        {
            FiberBeingTested = fiber;
            EndFiber = endFiber;
            Message = message;
            AllResults = allResults;
        }

        public int FiberBeingTested { get; private set; }
        public int EndFiber { get; private set; }
        public string Message { get; private set; }
        public System.Collections.Generic.List<Result> AllResults { get; private set; }
    }

    public class TestFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// The list passed as results is exposed through the singular-named Result property.
        /// </summary>
        public TestFinishedEventArgs(System.Collections.Generic.List<Result> results, string message)
        {
            Result = results;
            Message = message;
        }

        public System.Collections.Generic.List<Result> Result { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// Raised when a running test is cancelled.
    /// </summary>
    public class TestCancelledEventArgs : EventArgs
    {
        public TestCancelledEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class EngineStateEventArgs : EventArgs
    {
        /// <summary>
        /// Pairs an engine index with the OLTSStates value it has moved to.
        /// </summary>
        public EngineStateEventArgs(int engineIndex, OLTSStates engineState)
        {
            EngineIndex = engineIndex;
            EngineState = engineState;
        }

        public int EngineIndex { get; private set; }
        public OLTSStates EngineState { get; private set; }
    }

    public class TestCompletedEventArgs : EventArgs
    {
        public int Engine { get; set; }
        
        public bool DidPass { get; set; }

        /// <summary>
        /// Unlike the other event argument types, Engine and DidPass have public setters, so they
        /// can change after construction.
        /// </summary>
        public TestCompletedEventArgs(int engine, bool didPass)
        {
            Engine = engine;
            DidPass = didPass;
        }
    }
}
