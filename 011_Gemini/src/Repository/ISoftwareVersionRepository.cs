/*
 * Stores SoftwareVersion records: Put returns a SoftwareVersion, Get takes an id, and List takes
 * no filter.
 */
using Gemini.Shared;
using System;
using System.Collections.Generic;
using Gemini.DataAccess;

namespace Gemini.Repository
{
    public interface ISoftwareVersionRepository: IBaseRepository<SoftwareVersion>, IDisposable
    {
        SoftwareVersion Put(SoftwareVersion software);
        SoftwareVersion Get(string id);
        IList<SoftwareVersion> List();
    }
}
