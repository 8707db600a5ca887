/*
 * Stores OLTS reference records, keyed by device serial number and engine index, in a JSON-lines
 * file in the Personal folder, and answers queries from an in-memory copy. Public methods first
 * call GuardPublicMethods, which runs Init lazily. Init sets the file path, loads every line into
 * _referenceEntries and snapshots the connected device, or a fixed emulated one, into the static
 * _deviceInfo. Queries filter the cache by the Turbo Module serial number from that snapshot.
 * SaveReference reloads the file, merges the new record by replacement rules, rewrites the whole
 * file and reloads it again.
 */
using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using Android.App;
using Newtonsoft.Json;
using System.IO;
using Plugin.Settings.Abstractions;
using Gemini.Models.Constants;
using Gemini.Shared;
using Gemini.Olts;
using CommonServiceLocator;
using LANLADOR.Foundation.Android;


namespace Gemini.Services
{
    public class ReferenceSerializer : Gemini.Shared.IReferenceSerializer
    {
        /// <summary>
        /// Static, so the path set by Init is shared by all instances.
        /// </summary>
        private static string _referenceFilePath;

        private const string _referenceFileName = "Gemini-References.json";
        private const string _vendorPath = "com.lanlador.gemini";

        /// <summary>
        /// Used in emulation mode; its empty serial number means only records saved under an empty
        /// serial will match.
        /// </summary>
        private readonly RogueDevice _emulatedRogueDevice = new RogueDevice("emulated", "emulated")
        {
            SerialNumber = string.Empty,
            TheTurboModule = new TurboModule() { SerialNumber = string.Empty, Description = "emulator" }
        };

        /// <summary>
        /// In-memory copy of the file; every reload clears and refills this same list.
        /// </summary>
        private IList<OltsReferenceData> _referenceEntries = new List<OltsReferenceData>();
        /// <summary>
        /// Evaluated on each access from the support service or the emulated device; the query
        /// methods do not read this directly but use the static _deviceInfo copy taken from it.
        /// </summary>
        public RogueDevice DeviceInfo
        {
            get
            {
                if (!GeminiEnvironment.EmulationMode)
                {
                    return _rogueSupport.ConnectedRogueDevice;
                }
                else
                {
                    return _emulatedRogueDevice;
                }
            }
        }
        /// <summary>
        /// Snapshot taken by SetOltsModuleInfo; static, so it is shared across instances and
        /// refreshed only through Init or GuardPublicMethods.
        /// </summary>
        private static RogueDevice _deviceInfo;
        private IRogueDeviceSupportService _rogueSupport;
        private ITimezoneService _timezoneService;

        private bool isInitialized = false;

        /// <summary>
        /// Both services are resolved from the service locator here, so both must be resolvable
        /// when this class is constructed.
        /// </summary>
        public ReferenceSerializer()
        {
            _rogueSupport = ServiceLocator.Current.GetInstance<IRogueDeviceSupportService>();
            _timezoneService = ServiceLocator.Current.GetInstance<ITimezoneService>();

        }

        /// <summary>
        /// SetUpReferenceFiles and RetrieveReferenceData catch their own exceptions, so a bad path
        /// or an unreadable file still lets Init finish and mark itself initialized with whatever
        /// was loaded.
        /// </summary>
        public void Init()
        {
            try
            {
                // Sets up the path of the file that is used to store references
                SetUpReferenceFiles();

                RetrieveReferenceData();

                SetOltsModuleInfo();
                this.isInitialized = true;
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log(string.Format("Error initializing the ReferenceSerializer: {0}", ex));
            }
        }

        private void SetOltsModuleInfo()
        {
            _deviceInfo = this.DeviceInfo;
        }

        private void SetUpReferenceFiles()
        {
            try
            {
                _referenceFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), _referenceFileName);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log("Error trying to initialize reference file directory. Exception={0}", ex);
            }
        }

        /// <summary>
        /// Reloads the cache from disk, where each line holds one JSON OltsReferenceData. A missing
        /// file leaves the cache empty. An exception, such as a line that is not valid JSON, stops
        /// the load and keeps the entries read before it.
        /// </summary>
        private void RetrieveReferenceData()
        {
            try
            {
                _referenceEntries.Clear();
                if (File.Exists(_referenceFilePath))
                {
                    var lines = System.IO.File.ReadAllLines(_referenceFilePath);
                    int ref_count = 0;
                    if (lines != null)
                    {
                        foreach (string line in lines)
                        {
                            string referenceFileData = line;
                            if (referenceFileData != null)
                            {
                                OltsReferenceData objReferenceData = null;
                                objReferenceData = JsonConvert.DeserializeObject<OltsReferenceData>(referenceFileData);
                                if (objReferenceData != null)
                                {
                                    // Repeated referencing methods in the stored list are
                                    // collapsed to one each, keeping the order in which they were
                                    // first seen.
                                    objReferenceData.ReferencingMethodList = DeDupeReferencingMethodList(objReferenceData.ReferencingMethodList);
                                    _referenceEntries.Add(objReferenceData);
                                }
                                else
                                {
                                    Logger.GetLogger().Log("Warning! reference data from file ( {0} ) was not of the correct type.  Reference data ignored.", objReferenceData);
                                }
                            }
                            ref_count++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log("Error retrieving reference values from file storage:{0}", ex);
            }
        }

        /// <summary>
        /// Returns the cached records for the current device serial and the given engine,
        /// optionally limited to those the test method supports (a null testMethod means any
        /// method). It returns null rather than an empty list when nothing matches, when device
        /// info or the serial number is missing, or when an exception occurs.
        /// </summary>
        public IList<OltsReferenceData> RetrieveReferenceData(TestMethod testMethod, int engineIndex)
        {
            try
            {
                this.GuardPublicMethods();
                if (_deviceInfo == null)
                {
                    Logger.GetLogger().Log(string.Format("ReferenceSerializer.RetrieveReferenceData did not have device info available to find reference for engine {0}", engineIndex));
                    return null;
                }
                // A device without Turbo Module info gets an empty-serial placeholder, so it then
                // matches only records stored with an empty serial.
                if (_deviceInfo.TheTurboModule == null)
                {
                    _deviceInfo.TheTurboModule = new TurboModule();
                    _deviceInfo.TheTurboModule.SerialNumber = string.Empty;
                    _deviceInfo.TheTurboModule.Description = "emulator";
                }
                if (_deviceInfo.TheTurboModule.SerialNumber == null)
                {
                    Logger.GetLogger().Log(string.Format("ReferenceSerializer.RetrieveReferenceData did not have a serial # available to find reference for engine {0}", engineIndex));
                    return null;
                }

                IList<OltsReferenceData> broaderMatches = null;
                foreach (var referenceData in _referenceEntries)
                {
                    // Example: serial "A1", engine 1 and a null testMethod return every record for
                    // A1 on engine 1, whatever its method.
                    if (referenceData.OltsSerialNumber.Equals(_deviceInfo.TheTurboModule.SerialNumber) &&
                        (testMethod == null || testMethod.IsSupportedBy(referenceData.ReferencingMethod)))
                    {
                        if (referenceData.EngineIndex == engineIndex)
                        {
                            if (broaderMatches == null)
                            {
                                broaderMatches = new List<OltsReferenceData>();
                            }
                            broaderMatches.Add(referenceData);
                        }
                    }
                }
                Logger.GetLogger().Log("RetrieveReferenceData() Returning Reference data for SerialNumber {0} and EngineIndex {1}", _deviceInfo.TheTurboModule.SerialNumber, engineIndex);
                return broaderMatches;
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log(string.Format("Exception trying to retrieve reference data={0}", ex));
            }
            return null;
        }

        /// <summary>
        /// Reloads the file and returns a two-slot array indexed by engine. Each slot holds that
        /// engine's newest record for the current serial, by ReferenceTimeStamp, or null if it has
        /// none. Records with an engine index of 2 or more are ignored. Missing device, Turbo
        /// Module or serial info returns null instead of the array.
        /// </summary>
        public OltsReferenceData[] RetrieveLastSavedReferenceData()
        {
            this.GuardPublicMethods();
            RetrieveReferenceData();
            var retVal = new OltsReferenceData[2];

            if (_deviceInfo == null)
            {
                Logger.GetLogger().Log("ReferenceSerializer.RetrieveLastSavedReferenceData did not have Rogue carrier info available to find reference");
                return null;
            }
            if (_deviceInfo.TheTurboModule == null)
            {
                Logger.GetLogger().Log("ReferenceSerializer.RetrieveLastSavedReferenceData did not have Turbo Module info available to find reference");
                return null;
            }
            if (_deviceInfo.TheTurboModule.SerialNumber == null)
            {
                Logger.GetLogger().Log("ReferenceSerializer.RetrieveLastSavedReferenceData did not have a Rogue Turbo serial # available to find reference");
                return null;
            }
            try
            {
                foreach (var referenceData in _referenceEntries)
                {
                    if (referenceData != null &&
                        referenceData.OltsSerialNumber.Equals(_deviceInfo.TheTurboModule.SerialNumber) &&
                        referenceData.EngineIndex < retVal.Length)
                    {
                        // Example: two engine 0 records stamped t1 and t2, with t2 later, leave
                        // slot 0 holding the t2 record regardless of their order in the file.
                        if ((retVal[referenceData.EngineIndex] == null) ||
                                (referenceData.ReferenceTimeStamp > retVal[referenceData.EngineIndex].ReferenceTimeStamp))
                        {
                            retVal[referenceData.EngineIndex] = referenceData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log(string.Format("RetrieveLastSavedReferenceData: Exception trying to retrieve reference data={0}", ex));
            }

            return retVal;
        }


        /// <summary>
        /// Merges one record into the file under the current serial and the given engine, and
        /// returns true only if the rewritten file was saved. The working copy newList starts with
        /// all stored records. Conflicting records are removed from it, the new record is added,
        /// and the result is culled and written back as one JSON line per record.
        /// </summary>
        public bool SaveReference(OltsReferenceData newReferenceData, int engineIndex)
        {
            this.GuardPublicMethods();

            if (newReferenceData == null)
            {
                return false;
            }

            List<OltsReferenceData> newList = new List<OltsReferenceData>();
            try
            {
                // Reloading first makes the merge start from the file's current contents rather
                // than an older cache.
                RetrieveReferenceData();

                newList.AddRange(_referenceEntries);

                // The caller's object is changed in place: its serial and engine index are
                // overwritten here, and its null time zones are filled in below.
                newReferenceData.OltsSerialNumber = _deviceInfo.TheTurboModule.SerialNumber;
                newReferenceData.EngineIndex = engineIndex;

                OltsReferenceData referenceToUpdate = null;
                foreach (var referenceData in _referenceEntries)
                {
                    if (referenceData != null && referenceData.OltsSerialNumber != null)
                    {
                        bool shouldConsiderRemainingTests = true;
                        // An ORL record and a loss record never replace each other, so the
                        // replacement rules are skipped for such a pair; only the exact-match
                        // check further down still applies.
                        if ((referenceData.ReferencingMethod.IsOrlReference && newReferenceData.ReferencingMethod.IsLossReference) ||
                            (referenceData.ReferencingMethod.IsLossReference && newReferenceData.ReferencingMethod.IsOrlReference))
                        {
                            shouldConsiderRemainingTests = false;
                        }
                        if (shouldConsiderRemainingTests)
                        {
                            bool replacesPreviousReference = false;
                            // For the same serial and engine, a different referencing method
                            // replaces the old record, and the same method with a different
                            // polarity also replaces it.
                            if (referenceData.OltsSerialNumber.Equals(newReferenceData.OltsSerialNumber) &&
                                referenceData.EngineIndex == engineIndex &&
                               referenceData.ReferencingMethod != newReferenceData.ReferencingMethod)
                            {
                                replacesPreviousReference = true;
                            }
                            else if (referenceData.OltsSerialNumber.Equals(newReferenceData.OltsSerialNumber) &&
                                     referenceData.EngineIndex == engineIndex &&
                                     (referenceData.ReferencingMethod == newReferenceData.ReferencingMethod) &&
                                     (referenceData.Polarity != newReferenceData.Polarity))
                            {
                                replacesPreviousReference = true;
                            }
                            if (replacesPreviousReference)
                            {
                                // If the record cannot be removed from the copy, the exception
                                // aborts the save and the method returns false.
                                if (!newList.Remove(referenceData))
                                {
                                    throw new Exception(string.Format("Could not remove previous referencing record {0} with reference type {1} and polarity {2}", 
                                             referenceData, referenceData.ReferencingMethod, referenceData.Polarity ?? string.Empty));
                                }
                                else
                                {
                                    // A record that has just been removed cannot also be the exact
                                    // match, so the exact-match check is skipped for it.
                                    continue;
                                }
                            }
                        }
                        // The same serial, engine, method and polarity counts as an update: that
                        // record is dropped and the new one takes its place. The scan stops at the
                        // first such match.
                        if (referenceData.OltsSerialNumber.Equals(newReferenceData.OltsSerialNumber) &&
                                referenceData.EngineIndex == engineIndex &&
                                (referenceData.ReferencingMethod == newReferenceData.ReferencingMethod) &&
                                (referenceData.Polarity == newReferenceData.Polarity))
                        {
                            referenceToUpdate = referenceData;
                            break;
                        }
                    }
                }

                if (referenceToUpdate != null)
                {
                    if (!newList.Remove(referenceToUpdate))
                    {
                        throw new Exception(string.Format("Could not remove ReferenceData {0} to update with data from {1}", referenceToUpdate, newReferenceData));
                    }
                }

                // Measurements without a time zone get the device's local time zone, so each
                // stored value carries one.
                string timezone = _timezoneService.GetLocalTimezone();

                if (newReferenceData == null)
                {
                    return false;
                }

                // Update TimeZone values
                if (newReferenceData.Loss != null && newReferenceData.Loss.Count > 0)
                {
                    foreach (PowerTestData obj in newReferenceData.Loss.Values)
                    {
                        if (obj.TimeZone == null)
                        {
                            obj.TimeZone = timezone;
                        }
                    }
                }
                if (newReferenceData.Length != null && newReferenceData.Length.Count > 0)
                {
                    foreach (LengthTestData obj in newReferenceData.Length.Values)
                    {
                        if (obj.TimeZone == null)
                        {
                            obj.TimeZone = timezone;
                        }
                    }
                }
                if (newReferenceData.MinOrlLoss != null && newReferenceData.MinOrlLoss.Count > 0)
                {
                    foreach (ORLTestData obj in newReferenceData.MinOrlLoss.Values)
                    {
                        if (obj.TimeZone == null)
                        {
                            obj.TimeZone = timezone;
                        }
                    }
                }
                if (newReferenceData.MaxOrlLoss != null && newReferenceData.MaxOrlLoss.Count > 0)
                {
                    foreach (ORLTestData obj in newReferenceData.MaxOrlLoss.Values)
                    {
                        if (obj.TimeZone == null)
                        {
                            obj.TimeZone = timezone;
                        }
                    }
                }
                newList.Add(newReferenceData);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log(string.Format("Error saving reference data - match process {0}", ex));
                return false;
            }

            try
            {
                // The file is deleted and then re-created by AppendText, so the write normally
                // produces a fresh file; a failed delete is only logged, and the write goes on.
                File.Delete(_referenceFilePath);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log(string.Format("Did not delete file {0} (reason={1}).", _referenceFilePath, ex));
            }

            try
            {
                // CullObsoleteReferences decides which merged records are written; only its result
                // reaches the file.
                IList<OltsReferenceData> finalList = OltsReferenceData.CullObsoleteReferences(newList);
                using (StreamWriter outputFile = File.AppendText(_referenceFilePath))
                {
                    // each entry is serialized as one json line to make life easier when reading back
                    string json = string.Empty;
                    foreach (var entry in finalList)
                    {
                        json = JsonConvert.SerializeObject(entry);
                        outputFile.WriteLine(json);
                        Logger.GetLogger().Log("Saving Reference File={0} Reference Data --->>>{1}", _referenceFilePath, json);
                    }
                }
                Logger.GetLogger().Log("SaveReference() Saved Reference data for SerialNumber {0} and EngineIndex {1}", _deviceInfo.TheTurboModule.SerialNumber, engineIndex);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log("Error saving reference data={0}", ex);
                return false;
            }
            // Reloading after the write makes the cache match exactly what was saved.
            RetrieveReferenceData();
            return true;
        }

        /// <summary>
        /// Empties both the cache and the file; unlike the other public methods it catches nothing,
        /// so a delete error reaches the caller.
        /// </summary>
        public void ClearArchive()
        {
            this.GuardPublicMethods();
            _referenceEntries.Clear();
            File.Delete(_referenceFilePath);
        }

        /// <summary>
        /// Returns a new list that keeps the first occurrence of each method, compared with
        /// Contains; a null input gives an empty list.
        /// </summary>
        private List<ReferencingMethod> DeDupeReferencingMethodList(IList<ReferencingMethod> referencingMethods)
        {
            if (referencingMethods == null)
            {
                return new List<ReferencingMethod>();
            }
            List<ReferencingMethod> deDupedList = new List<ReferencingMethod>();
            foreach (ReferencingMethod referenceType in referencingMethods)
            {
                if (!deDupedList.Contains(referenceType))
                {
                    deDupedList.Add(referenceType);
                }
            }
            return deDupedList;
        }

        /// <summary>
        /// Runs Init on first use. After that, if the device snapshot or its Turbo Module is
        /// missing, it takes a new snapshot, so a device connected after Init is picked up.
        /// </summary>
        private void GuardPublicMethods()
        {
            if (!isInitialized)
            {
                this.Init();
            }
            else if (_deviceInfo == null || _deviceInfo.TheTurboModule == null)
            {
                Logger.GetLogger().Log("ReferenceSerializer.RetrieveReferenceData() _deviceInfo not well initialized 1");
                this.SetOltsModuleInfo();
            }
        }
    }
}
