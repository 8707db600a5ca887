/*
 * Bundles a project, fiber group, test setup, results, references and limit. Its constructor and
 * properties are internal, so only this assembly can build or read it.
 */
using Gemini.Models;
using System.Collections.Generic;

namespace Gemini.Shared
{
    public class TurboAtdData
    {
        internal TurboAtdData()
        {
        }

        internal Project Project { get; set; }
        internal FiberGroup FiberGroup { get; set; }
        internal TestSetup TestSetup { get; set; }
        internal IList<Result> Results { get; set; }
        internal IList<Reference> References { get; set; }
        internal Limit Limit { get; set; }
    }
}
