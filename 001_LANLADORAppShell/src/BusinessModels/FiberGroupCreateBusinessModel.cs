/*
 * Loads lookup data (fiber types, polarity types, and test types with their test setups) and
 * creates or updates fiber group records through the data access manager. The parameterless
 * GetFiberGroupInstance builds an unsaved fiber group with one test-setup slot per test type. Each
 * slot lists the setups for that type that are not archived or deleted and belong to the selected
 * organization. CreateFiberGroup and UpdateFiberGroup copy ids from the attached FiberType,
 * PolarityType and each TestSetup into key fields, write the group, call the progress update
 * service with its id, and then stamp the owning project. Every public method catches any
 * exception, logs it and returns null, so callers must check for null.
 */
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.BusinessModels
{
    /// <summary>
    /// Furnishes a FiberGroupCreateBusinessModel implementation of the <see cref="IFiberGroupCreateBusinessModel" />.
    /// </summary>
    /// <seealso cref="LANLADOR.AppShell.BusinessModels.Interfaces.IFiberGroupCreateBusinessModel" />
    public class FiberGroupCreateBusinessModel : IFiberGroupCreateBusinessModel
    {
        #region Data Members

        /// <summary>
        /// Data access manager used for every read and write in this class.
        /// </summary>
        private readonly IDalManager _dalManager;
        
        // service(s)
        private readonly ILogger _logger;
        /// <summary>
        /// Service called with the group's id after each insert or update, once the group row has
        /// been written.
        /// </summary>
        private readonly IFiberGroupResultProgressUpdate _fiberGroupResultProgressUpdate;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FiberGroupCreateBusinessModel" /> class.
        /// </summary>
        /// <param name="dalManager">The data access layer manager.</param>
        /// <param name="logger">Application logging service.</param>
        /// <param name="fiberGroupResultProgressUpdate">The fiber group result progress update.</param>
        public FiberGroupCreateBusinessModel(IDalManager dalManager, ILogger logger, IFiberGroupResultProgressUpdate fiberGroupResultProgressUpdate)
        {
            // get the parameters and set the class level component(s)
            _dalManager = dalManager;
            _logger = logger;
            _fiberGroupResultProgressUpdate = fiberGroupResultProgressUpdate;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the fiber types.
        /// </summary>
        /// <returns>Fiber Types</returns>
        public async Task<List<FiberType>> GetFiberTypes()
        {
            // Any failure is logged and becomes a null result rather than a thrown exception.
            try
            {
                //get fiber types
                List<FiberType> fiberTypes = await _dalManager.GetAsync<FiberType>();
                return fiberTypes;
            }
            catch (Exception ex)
            {
                _logger.Exception("FiberGroupCreateBusinessModel: Get Fiber Type Failure", ex);
            }
            return null;
        }


        /// <summary>
        /// Gets the fiber group instance.
        /// </summary>
        /// <returns>Fiber Group Instance</returns>
        public async Task<FiberGroup> GetFiberGroupInstance()
        {
            try
            {
                FiberGroup fiberGroup = new FiberGroup();
                // Starting with an empty list means the loop below only appends. A group built
                // when there are no test types still has a non-null, empty list.
                fiberGroup.FiberGroupTestSetups = new List<FiberGroupTestSetup>();

                //get test types
                List<TestType> testtypes = await _dalManager.GetAsync<TestType>();

                // One slot per test type, in the order the store returns them; for example, three
                // test types give three FiberGroupTestSetup entries.
                foreach (var testtype in testtypes)
                {
                    FiberGroupTestSetup _fiberGroupTestSetup = new FiberGroupTestSetup();
                    _fiberGroupTestSetup.TestType = testtype;
                    _fiberGroupTestSetup.TestSetupText = testtype.Text;
                    _fiberGroupTestSetup.TestTypeId = testtype.Id;
                    // Each test type runs its own query, so the number of awaited reads grows with
                    // the number of test types. SelectedOrganizationId is read at call time, so
                    // the lists follow whichever organization is selected when this runs.
                    _fiberGroupTestSetup.TestSetups = await _dalManager.GetAsync<TestSetupBase>(e => e.TestTypeId == testtype.Id && !e.Archived && !e.Deleted && e.OrganizationId == ApplicationConstants.SelectedOrganizationId);
                    fiberGroup.FiberGroupTestSetups.Add(_fiberGroupTestSetup);
                }
                return fiberGroup;
            }
            catch (Exception ex)
            {
                _logger.Exception("FiberGroupCreateBusinessModel: Get Fiber Group Failure", ex);
            }
            // Reached only after an exception was logged; callers get null instead of a partly
            // built group.
            return null;
        }

        /// <summary>
        /// Creates the fiber group.
        /// </summary>
        /// <param name="fibergroup">The fibergroup.</param>
        /// <returns>Created Fiber Group</returns>
        public async Task<FiberGroup> CreateFiberGroup(FiberGroup fibergroup)
        {

            try
            {
                // A new GUID string is assigned on every call and overwrites any Id the caller
                // set, so passing the same object twice inserts two records.
                fibergroup.Id = Guid.NewGuid().ToString();
                fibergroup.Local = true;
                fibergroup.LastUpdated = Timestamp.CurrentTimestamp();

                //set foreign keys
                if (fibergroup.FiberType != null)
                {
                    // When FiberType is null, FiberTypeId keeps whatever value the caller set.
                    fibergroup.FiberTypeId = fibergroup.FiberType.Id;
                }

                if (fibergroup.PolarityType != null)
                {
                    // Unlike FiberTypeId, the polarity key is never left as is: a missing
                    // PolarityType falls back to the Id of the NONE entry.
                    fibergroup.PolarityTypeId = fibergroup.PolarityType.Id;
                }
                else
                {
                    //If no PolarityType defined, assign default
                    fibergroup.PolarityTypeId = DAL.DataStorage.PolarityType.NONE.Id;
                }


                //set testsetup ids
                if (fibergroup.FiberGroupTestSetups != null)
                {
                    foreach (var fiberGroupTestSetup in fibergroup.FiberGroupTestSetups)
                    {
                        if (fiberGroupTestSetup.TestSetup != null)
                        {
                            fiberGroupTestSetup.TestSetupId = fiberGroupTestSetup.TestSetup.Id;
                        }
                        // Order matters here. The setup's real Id is copied first and then
                        // replaced by "0" when the chosen setup is named None, so that choice is
                        // stored as "0". Entries with a null TestSetup keep their existing
                        // TestSetupId.
                        if (fiberGroupTestSetup.TestSetup != null && fiberGroupTestSetup.TestSetup.Name == Translations.Text_None)
                        {
                            fiberGroupTestSetup.TestSetupId = "0";
                        }
                    }
                }

                //Inserting FiberGroup
                await _dalManager.InsertAsync<FiberGroup>(fibergroup);

                //Updating Fibergroup Result Progress Info
                await _fiberGroupResultProgressUpdate.UpdateProgress(fibergroup.Id);

                //updated projects Modified date
                var project = await _dalManager.GetAsync<Project>(fibergroup.ProjectUid);
                // The project found by ProjectUid is flagged Local and re-stamped so its modified
                // time follows the group. If the lookup yields null, this line throws, and the
                // method logs and returns null even though the group was already inserted.
                project.Local = true;
                project.LastUpdated = Timestamp.CurrentTimestamp();
                await _dalManager.UpdateAsync<Project>(project);

                // Returns the same instance that was passed in, now carrying the new Id, timestamp
                // and key fields.
                return fibergroup;
            }
            catch (Exception ex)
            {
                _logger.Exception("FiberGroupCreateBusinessModel: Create Fiber Group Failure", ex);
            }
            return null;
        }

        /// <summary>
        /// Updates the fiber group.
        /// </summary>
        /// <param name="fibergroup">The fibergroup.</param>
        /// <returns>Updated Fiber Group</returns>
        public async Task<FiberGroup> UpdateFiberGroup(FiberGroup fibergroup)
        {

            try
            {
                // Unlike CreateFiberGroup, the existing Id is kept, so the object passed in must
                // already hold a stored Id.
                fibergroup.Local = true;
                fibergroup.LastUpdated = Timestamp.CurrentTimestamp();

                //set foreign keys
                if (fibergroup.FiberType != null)
                {
                    fibergroup.FiberTypeId = fibergroup.FiberType.Id;
                }

                if (fibergroup.PolarityType != null)
                {
                    fibergroup.PolarityTypeId = fibergroup.PolarityType.Id;
                }
                else
                {
                    // Same fallback as on create: no PolarityType means the NONE entry's Id.
                    fibergroup.PolarityTypeId = DAL.DataStorage.PolarityType.NONE.Id;
                }

                //set testsetup ids
                if (fibergroup.FiberGroupTestSetups != null)
                {
                    foreach (var fiberGroupTestSetup in fibergroup.FiberGroupTestSetups)
                    {
                        if (fiberGroupTestSetup.TestSetup != null)
                        {
                            // Same two-step mapping as on create: copy the setup Id, then override
                            // it with "0" for the None entry.
                            fiberGroupTestSetup.TestSetupId = fiberGroupTestSetup.TestSetup.Id;
                        }

                        //When TestSetup is set to None, TestSetupId is set to 0
                        if (fiberGroupTestSetup.TestSetup != null && fiberGroupTestSetup.TestSetup.Name == Translations.Text_None)
                        {
                            fiberGroupTestSetup.TestSetupId = "0";
                        }
                    }
                }

                // The group is written first and UpdateProgress runs afterwards with its id.
                // Nothing here undoes this write if a later step throws.
                await _dalManager.UpdateAsync<FiberGroup>(fibergroup);

                //Update Fiber Group with GroupResult
                await _fiberGroupResultProgressUpdate.UpdateProgress(fibergroup.Id);

                // Mirrors the project stamp in CreateFiberGroup. A failure here comes after the
                // group update and still yields null to the caller.
                var project = await _dalManager.GetAsync<Project>(fibergroup.ProjectUid);
                project.Local = true;
                project.LastUpdated = Timestamp.CurrentTimestamp();
                await _dalManager.UpdateAsync<Project>(project);

                return fibergroup;
            }
            catch (Exception ex)
            {
                // This handler also passes the runtime type to the logger, unlike the other
                // handlers in this class.
                _logger.Exception("FiberGroupCreateBusinessModel: Update FiberGroup Failure", ex, this.GetType());
            }
            return null;
        }

        /// <summary>
        /// Gets the polarity types.
        /// </summary>
        /// <returns>Polarity Types</returns>
        public async Task<List<PolarityType>> GetPolarityTypes()
        {
            try
            {
                //get polarity types
                List<PolarityType> polarityTypes = await _dalManager.GetAsync<PolarityType>();
                // The list comes straight from the data access manager with no filtering on
                // Archived or Deleted.
                return polarityTypes;
            }
            catch (Exception ex)
            {
                _logger.Exception("FiberGroupCreateBusinessModel: Get Polarity Types Failure", ex);
            }
            return null;
        }


        /// <summary>
        /// Gets the fiber group instance.
        /// </summary>
        /// <param name="fiberGroupId">The fiber group identifier.</param>
        /// <returns>Fiber Group Instance</returns>
        public async Task<FiberGroup> GetFiberGroupInstance(string fiberGroupId)
        {
            try
            {
                //existing fibergroup
                FiberGroup fibergroup = await _dalManager.GetAsync<FiberGroup>(fiberGroupId);
                // This overload does only the single lookup by id. It does not build the
                // per-test-type setup slots that the parameterless overload adds.
                return fibergroup;
            }
            catch (Exception ex)
            {
                _logger.Exception("FiberGroupCreateBusinessModel: Get Fiber Group Failure", ex);
            }
            // Null here can mean a logged failure; whatever the lookup itself returns for an
            // unknown id is passed through unchanged.
            return null;
        }

        #endregion
    }
}
