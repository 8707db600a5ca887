/*
 * Keeps OLTS reference data per engine index in a dictionary and can mirror it to an archive
 * through an IReferenceSerializer. With ContinuouslyArchive on, each read or change first reloads
 * engines 0 to 3 from the archive. Each change then writes the whole dictionary back, which keeps
 * memory and archive in step. The serializer comes from the constructor, or from the service
 * locator when none is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANLADOR.RoguePlatform.CoreServices;
using CommonServiceLocator;
using Foundation.Utils.Collections;
using Gemini.Services;
using Gemini.Shared;

namespace Gemini.Devices
{
    public class ReferencedDevice : IReferencedDevice
    {

        /// <summary>
        /// The dictionary passed in is stored and changed in place. When no serializer is given,
        /// one is resolved from ServiceLocator.Current, so the locator must be configured before
        /// construction in that case.
        /// </summary>
        public ReferencedDevice(IDictionary<int, IList<OltsReferenceData>> referenceDictionary, bool continuouslyArchive,
            IReferenceSerializer referenceSerializerInstance = null)
        {
            this.ReferenceDictionary = referenceDictionary;
            this.ReferenceSerializerInstance = referenceSerializerInstance;
            this.ContinuouslyArchive = continuouslyArchive;
            if (ReferenceSerializerInstance != null)
            {
                return;
            }
            this.ReferenceSerializerInstance = ServiceLocator.Current.GetInstance<IReferenceSerializer>();
        }

        #region Properties

        protected internal IDictionary<int, IList<OltsReferenceData>> ReferenceDictionary { get; set; }

        protected internal IReferenceSerializer ReferenceSerializerInstance { get; set; }

        protected internal bool ContinuouslyArchive { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads only engine indexes 0 through 3, always passing null as the first argument. An
        /// engine whose archive lookup returns null keeps its in-memory entry.
        /// </summary>
        public virtual void LoadReferencesFromArchive()
        {
            for (var i = 0; i < 4; i++)
            {
                var referenceResult = this.ReferenceSerializerInstance.RetrieveReferenceData(null, i);
                if (referenceResult != null)
                {
                    this.ReferenceDictionary.AddOrUpdateEntry(i, referenceResult);
                }
            }
        }

        /// <summary>
        /// Writes every reference of every engine one at a time and skips engines whose list is
        /// null. It does not clear the archive first; ClearReferenceData does that before calling
        /// here.
        /// </summary>
        public virtual void SaveReferencesToArchive()
        {
            foreach (var engine in this.ReferenceDictionary.Keys)
            {
                var references = this.ReferenceDictionary[engine];
                if (references != null)
                {
                    foreach (var reference in references)
                    {
                        ReferenceSerializerInstance.SaveReference(reference, engine);
                    }
                }
            }
        }

        #endregion

        #region IReferencedDevice Members

        /// <summary>
        /// Returns null rather than an empty list for an unknown engine. The list returned is the
        /// stored one, so changes to it change the device's state.
        /// </summary>
        public IList<OltsReferenceData> GetReferenceData(int engineIndex)
        {
            if (ContinuouslyArchive)
            {
                LoadReferencesFromArchive();
            }
            if (!this.ReferenceDictionary.ContainsKey(engineIndex))
            {
                return null;
            }
            return this.ReferenceDictionary[engineIndex];
        }

        /// <summary>
        /// Appends rather than replaces, so an engine can hold several references; a new list is
        /// created on the engine's first use.
        /// </summary>
        public void SetReferenceData(OltsReferenceData reference, int engineIndex)
        {
            if (reference == null) throw new ArgumentNullException("reference");
            if (!this.ReferenceDictionary.ContainsKey(engineIndex))
            {
                this.ReferenceDictionary.Add(engineIndex, new List<OltsReferenceData>());
            }
            this.ReferenceDictionary[engineIndex].Add(reference);
             if (ContinuouslyArchive)
            {
                SaveReferencesToArchive();
            }
        }

        /// <summary>
        /// An empty list still counts as having reference data; only a missing key or a null list
        /// gives false.
        /// </summary>
        public bool HasReferenceData(int engineIndex)
        {
            if (ContinuouslyArchive)
            {
                LoadReferencesFromArchive();
            }
            return this.ReferenceDictionary.ContainsKey(engineIndex) && this.ReferenceDictionary[engineIndex] != null;
        }

        /// <summary>
        /// True as soon as any stored reference's ReferencingMethodList supports tm.
        /// </summary>
        public bool HasReferenceData(int engineIndex, Gemini.Models.Constants.TestMethod tm)
        {
            if (ContinuouslyArchive)
            {
                LoadReferencesFromArchive();
            }
            if (!this.ReferenceDictionary.ContainsKey(engineIndex))
            {
                return false;
            }
            var referenceList = this.ReferenceDictionary[engineIndex];
            if (referenceList == null)
            {
                return false;
            }
            foreach (var reference in referenceList)
            {
                if (tm.IsSupportedBy(reference.ReferencingMethodList))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Merges the new reference into the engine's most recent one, chosen by
        /// ReferenceTimeStamp, and appends the merged result as a new entry while older entries
        /// stay. A missing or null list is replaced by an empty one first, so on the first call the
        /// reference is stored as given.
        /// </summary>
        public void MergeOrSetReferenceData(OltsReferenceData reference, int engineIndex)
        {
            if (ContinuouslyArchive)
            {
                LoadReferencesFromArchive();
            }
            if (!this.ReferenceDictionary.ContainsKey(engineIndex) || this.ReferenceDictionary[engineIndex] == null)
            {
                this.ReferenceDictionary[engineIndex] = new List<OltsReferenceData>();
            }
            var currentRef = this.ReferenceDictionary[engineIndex].GetMostRecent();

            OltsReferenceData retRef = null;

            if (currentRef != null)
            {
                retRef = currentRef.MergeReferenceData(reference);
            }
            else
            {
                retRef = reference;
            }
            this.ReferenceDictionary[engineIndex].Add(retRef);
            if (ContinuouslyArchive)
            {
                SaveReferencesToArchive();
            }
        }

        /// <summary>
        /// Drops the references of one engine. With continuous archiving on, the archive is read
        /// first and then rewritten from the engines that remain, so the cleared ones are not
        /// reloaded.
        /// </summary>
        public void ClearReferenceData(int engineIndex)
        {
            if (ContinuouslyArchive)
            {
                LoadReferencesFromArchive();
            }
            ReferenceDictionary.Remove(engineIndex);
            if (ContinuouslyArchive)
            {
                ReferenceSerializerInstance.ClearArchive();
                SaveReferencesToArchive();
            }
        }

        /// <summary>
        /// Keys are copied with ToArray so the dictionary is not changed while it is being
        /// enumerated. The archive is cleared only when clearArchive is true, whatever
        /// ContinuouslyArchive says.
        /// </summary>
        public void ClearReferences(bool clearArchive)
        {
            foreach (var engineIndex in ReferenceDictionary.Keys.ToArray())
            {
                ReferenceDictionary.Remove(engineIndex);
            }
            if (clearArchive)
            {
                ReferenceSerializerInstance.ClearArchive();
            }
        }

        #endregion
    }

}
