/*
 * Carries the fiber group and test type for a run-test request from FiberGroupListAdapter; both
 * are set only in the constructor.
 */
using System;
using Gemini.Models.Constants;
using Gemini.ObservableObjects;

namespace Gemini.Adapters
{
	public class RunTestEventArgs : EventArgs
	{
		public FiberGroupObservableObject FiberGroup{ get; private set; }
		public TestType TestType{ get; private set; }

		public RunTestEventArgs(FiberGroupObservableObject fiberGroup, TestType testType)
		{
			FiberGroup = fiberGroup;
			TestType = testType;
		}
	}
}
