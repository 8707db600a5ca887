/*
 * Loads FiberGroupTestSetup rows through the base repository and fills in each row's related test
 * type and candidate test setups before returning it. All three GetAsync overloads pass each
 * fetched row through SetProperties, which queries the injected test type and test setup
 * repositories. The setup list is narrowed by the globally selected organization id held in
 * ApplicationConstants. Failures while filling a row are rethrown as LANLADORRepositoryException,
 * with the serialized row or the requested id attached for context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using Newtonsoft.Json;
using System.Linq;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Exceptions;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;

namespace LANLADOR.AppShell.DAL.Repositories
{
    public class FiberGroupTestSetupRepository : BaseRepository<FiberGroupTestSetup>, IFiberGroupTestSetupRepository
    {
        /// <summary>
        /// Source of the candidate setups attached to each row, filtered by test type and
        /// organization.
        /// </summary>
        private readonly ITestSetupRepository _testSetupRepository;
        private readonly ITestTypeRepository _testTypeRepository;

        public FiberGroupTestSetupRepository(SqliteDb sqliteDb, ITestSetupRepository testSetupRepository, ITestTypeRepository testTypeRepository) : base(sqliteDb)
        {
            _testSetupRepository = testSetupRepository;
            _testTypeRepository = testTypeRepository;
        }

        public async Task<List<FiberGroupTestSetup>> GetAsync()
        {
            var fiberGroupTestSetupList = new List<FiberGroupTestSetup>();
            // Rows are filled one at a time, each awaiting its own lookups before the next starts.
            var list = await base.GetAsync();
            foreach (var item in list)
            {
                var fullFiberGroupTestSetup = await SetProperties(item);
                fiberGroupTestSetupList.Add(fullFiberGroupTestSetup);
            }

            return fiberGroupTestSetupList;
        }

        public async new Task<List<FiberGroupTestSetup>> GetAsync(Expression<Func<FiberGroupTestSetup, bool>> predicate)
        {
            var fiberGroupTestSetupList = new List<FiberGroupTestSetup>();
            var list = await base.GetAsync(predicate);
            // Null rows are skipped here, whereas the parameterless overload passes every row to
            // SetProperties.
            foreach (var item in list.Where(x => x != null))
            {
                var fullFiberGroupTestSetup = await SetProperties(item);
                fiberGroupTestSetupList.Add(fullFiberGroupTestSetup);
            }

            return fiberGroupTestSetupList;
        }

        /// <summary>
        /// Any failure, including a null row for an unknown id, is rethrown as
        /// LANLADORRepositoryException carrying the id.
        /// </summary>
        public async new Task<FiberGroupTestSetup> GetAsync(string id)
        {
            try
            {
                var fiberGroupTestSetup = await base.GetAsync(id);
                fiberGroupTestSetup = await SetProperties(fiberGroupTestSetup);
                return fiberGroupTestSetup;
            }
            catch (Exception ex)
            {
                throw new LANLADORRepositoryException(typeof(FiberGroupTestSetupRepository).FullName,
                    $"id:{id}", ex);
            }
        }

        /// <summary>
        /// Mutates and returns the same instance. A null argument fails on the first property
        /// access and surfaces as the wrapped exception.
        /// </summary>
        async Task<FiberGroupTestSetup> SetProperties(FiberGroupTestSetup fiberGroupTestSetup) 
        {
            try
            {
                // Rows without a test type are returned with their related properties left as they
                // were.
                if (fiberGroupTestSetup.TestTypeId != null)
                {
                    fiberGroupTestSetup.TestType = await _testTypeRepository.GetAsync(fiberGroupTestSetup.TestTypeId);
                    // Only setups that share the row's test type, belong to the selected
                    // organization and are neither archived nor deleted are offered.
                    fiberGroupTestSetup.TestSetups = await _testSetupRepository.GetAsync(e => !e.Archived && e.TestTypeId == fiberGroupTestSetup.TestTypeId && e.OrganizationId == ApplicationConstants.SelectedOrganizationId && !e.Deleted && !e.Archived);
                    fiberGroupTestSetup.TestSetupText = fiberGroupTestSetup.TestType.Text;
                    // Stays null when TestSetupId matches none of the filtered setups, for example
                    // when that setup is archived.
                    fiberGroupTestSetup.TestSetup = fiberGroupTestSetup.TestSetups.FirstOrDefault(e => e.Id == fiberGroupTestSetup.TestSetupId);
                }
                return fiberGroupTestSetup;
            }
            catch (Exception ex)
            {
                // Breaks into an attached debugger before the exception is wrapped and rethrown.
                Debugger.Break();
                throw new LANLADORRepositoryException(typeof(FiberGroupTestSetupRepository).FullName,
                    $"fiberGroupTestSetup:{JsonConvert.SerializeObject(fiberGroupTestSetup)}", ex);
            }
        }
    }
}
