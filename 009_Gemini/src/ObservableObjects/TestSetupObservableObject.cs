/*
 * Copies a test setup's uid, name and type into a plain object through FromTestSetup, which reads
 * each member from the given setup.
 */
using System;
using Gemini.Models;
using Gemini.Models.Constants;

namespace Gemini.ObservableObjects
{
	public class TestSetupObservableObject
	{
		public String Uid { get; set; }

		public String Name { get; set; }

		public TestType TestType { get; set; }

		public static TestSetupObservableObject FromTestSetup(TestSetup testSetup)
		{
			var viewModel = new TestSetupObservableObject
			{
				Name = testSetup.Name,
				TestType = testSetup.Type,
				Uid = testSetup.Uid
			};

			return viewModel;
		}
	}
}
