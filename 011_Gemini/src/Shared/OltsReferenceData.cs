using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Foundation.Utils.Collections;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Olts;

namespace Gemini.Shared
{
    /// <summary>
    /// Root class used to encapsulate the test data received from the OLTS
    /// while referencing.
    /// </summary>
    public class OltsReferenceData : IAFLNamedObject
    {
        /// <summary>
        /// One day; callers compare reference age against a span like this, and anything older
        /// counts as stale.
        /// </summary>
        public static readonly TimeSpan STALE_REFERENCE_THRESHOLD = TimeSpan.FromDays(1);
        protected internal String _oltsSerialNumber = null;
        protected internal List<ReferencingMethod> _referencingMethodList = null;
        protected internal ReferencingMethod _referencingMethod = null;

        public int EngineIndex { get; set; }

        /// <summary>
        /// Only loss and length readings are listed; ORL dictionaries are left out of the text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder lossData = new StringBuilder(); ;
            if (Loss != null)
            {
                foreach (String key in Loss.Keys)
                {
                    lossData.AppendFormat("{0}:{1}, ", key, Loss[key]);
                }
            }

            StringBuilder lengthData = new StringBuilder();
            if (Length != null)
            {
                foreach (String key in Length.Keys)
                {
                    lengthData.AppendFormat("{0}:{1}, ", key, Length[key]);
                }
            }

            return string.Format("[ReferenceData: OltsSerialNumber={0}, EngineIndex={1}, ReferencingMethod={2}\nPowerRefs={3}\nLengthRefs={4}\n]", OltsSerialNumber, EngineIndex, ReferencingMethod, lossData, lengthData);
        }


        /// <summary>
        /// The method list starts empty and the serial number starts empty rather than null, so key
        /// building never sees a null serial.
        /// </summary>
        public OltsReferenceData()
        {
            _referencingMethodList = new List<ReferencingMethod>();
            OltsSerialNumber = String.Empty;
        }

        /// <summary>
        /// With populate false the data dictionaries and ReferencingMethod stay null, so every
        /// reader below checks for null first.
        /// </summary>
        public OltsReferenceData(bool populate) : this()
        {
            if (populate)
            {
                ReferencingMethod = ReferencingMethod.NONE;
                MinOrlLoss = new Dictionary<string, ORLTestData>();
                MaxOrlLoss = new Dictionary<string, ORLTestData>();
                Loss = new Dictionary<string, PowerTestData>();
                Length = new Dictionary<string, LengthTestData>();
            }
        }

        /// <summary>
        /// A null method becomes NONE, so the method list always holds one entry after this
        /// constructor.
        /// </summary>
        public OltsReferenceData(ReferencingMethod referencingMethod) : this()
        {
            if (referencingMethod == null)
            {
                ReferencingMethod = ReferencingMethod.NONE;
            }
            else
            {
                ReferencingMethod = referencingMethod;
            }
        }

        /// <summary>
        /// Helper method to search all polarity names for the polarity.
        /// The important values to note here are tied to the PowerTestData
        /// object in RGM-UI - if that object changes definition of test
        /// key identifiers, this change.  this is not a great solution
        /// but it works.
        /// </summary>
        public String Polarity
        {
            get
            {
                String polarity = string.Empty;

                if (Loss != null )
                {
                    if (Loss.Count > 0)
                    {
                        if (Loss.Keys != null)
                        {
                            if (Loss.Keys.Count > 0)
                            {
                                // Only the first key is looked at, on the assumption that every
                                // loss key in one object shares the same method tag.
                                String key = Loss.Keys.First();
                                if (key.Contains("MethodB"))
                                {
                                    polarity = "B";
                                }
                                else if (key.Contains("MethodA"))
                                {
                                    polarity = "A";
                                }
                                else if (key.Contains("MethodC"))
                                {
                                    polarity = "C";
                                }
                                else if (key.Contains("Base8"))
                                {
                                    polarity = "Base8";
                                }
                            }
                        }
                    }
                }

                return polarity;
            }
        }

        /// <summary>
        /// Null elements and objects with any stale test both return true; a null collection
        /// returns false.
        /// </summary>
        public static bool AreSomeReferencesStale(IEnumerable<OltsReferenceData> oltsReferenceArray, TimeSpan timeSpan, IEnumerable<TestMethod> testMethods)
        {
            // There are no references - all of them are missing (this
            // is a special case in that null means there are no references).
            if (oltsReferenceArray == null)
            {
                return false;
            }

            foreach (OltsReferenceData oltsReference in oltsReferenceArray)
            {
                if (oltsReference == null)
                {
                    return true;
                }

                // GetTestsWithStaleReferences returns null rather than an empty list when nothing
                // is stale, so a non-null result means stale.
                if (oltsReference.GetTestsWithStaleReferences(timeSpan, testMethods)!= null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an arbitrary first entry; callers that need a specific wavelength must read
        /// Length directly.
        /// </summary>
        public LengthTestData GetLength()
        {
            if (Length != null && Length.Count > 0)
            {
                return Length.Values.First();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Safe accessor for Loss data
        /// </summary>
        /// <returns></returns>
        public List<PowerTestData> GetLosses()
        {
            if (Loss != null)
            {
                return Loss.Values.ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Safe accessor for ORL reference data (maximum values)
        /// </summary>
        /// <returns></returns>
        public List<ORLTestData> GetMaxORLLosses()
        {
            if (MaxOrlLoss != null)
            {
                return MaxOrlLoss.Values.ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Safe accessor for ORL reference data (minimum values)
        /// </summary>
        /// <returns></returns>
        public List<ORLTestData> GetMinORLLosses()
        {
            if (MinOrlLoss != null)
            {
                return MinOrlLoss.Values.ToList();
            }
            else
            {
                return null;
            }
        }

        public IList<ReferencingMethod> GetReferencingMethods()
        {
            return _referencingMethodList;
        }

        public bool HasDataForReferencingMethod(ReferencingMethod referencingMethod)
        {
            return ObjectNameKey.Contains(referencingMethod.Id);
        }

        public bool HasLength()
        {
            if (Length != null && Length.Count > 0)
            {
                return true;
            }

            return false;
        }

        public bool HasLoss()
        {
            if (Loss != null && Loss.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both the min and max ORL sets must be non-empty. As a side effect, if either is missing
        /// both are set to null, so one half-filled set never remains.
        /// </summary>
        public bool HasORL()
        {
            if ((MinOrlLoss != null && MinOrlLoss.Count > 0) && (MaxOrlLoss != null && MaxOrlLoss.Count > 0))
            {
                return true;
            }
            else
            {
                MinOrlLoss = null;
                MaxOrlLoss = null;
                return false;
            }
        }

        /// <summary>
        /// Utility metho d to provide a human-readable string comprised
        /// of all the referencing methods in given list.
        /// </summary>
        /// <param name="referencingMethods"></param>
        /// <returns></returns>
        public static String MakeCombinedText(IList<ReferencingMethod> referencingMethods)
        {
            if (referencingMethods == null)
            {
                return String.Empty;
            }

            // A list holding one null yields empty text; a null inside a longer list is not
            // handled here.
            if (referencingMethods.Count == 1)
            {
                if (referencingMethods[0] == null)
                {
                    return String.Empty;
                }
            }

            // Entries are joined with " | ", for example "A | B" for two methods.
            String combinedTextMethod = String.Empty;
            for (int i = 0; i < referencingMethods.Count; i++)
            {
                combinedTextMethod += referencingMethods[i].Text;
                if (i != referencingMethods.Count - 1)
                {
                    combinedTextMethod += " | ";
                }
            }

            return combinedTextMethod;
        }

        /// <summary>
        /// Make a represenation of this reference object for latter
        /// retrieval and comparison to OltsReferenceData objects.
        /// This should be the only way that OltsReferenceData objects
        /// are stored in the cache of references.
        /// </summary>
        /// <returns></returns>
        public String MakeReferenceKey()
        {
            String key = string.Empty + CombinedReferenceMethodText;
            // Integer addition happens before string concatenation, so EngineIndex 2 appends
            // "250". The serial number is then appended directly after it.
            key += 124 + EngineIndex + 124; // 124 is a crazy high number most users will not employ.
            key += OltsSerialNumber;

            return key;
        }

        /// <summary>
        /// Ids are joined with a bare "|", for example "1|3". This form is what ObjectNameKey
        /// returns and what HasDataForReferencingMethod searches.
        /// </summary>
        public static String MakeStringKey(IList<ReferencingMethod> referencingMethods)
        {
            if (referencingMethods == null)
            {
                return null;
            }

            String combinedMethodKeyWithBars = String.Empty;

            for (int i = 0; i < referencingMethods.Count; i++)
            {
                combinedMethodKeyWithBars += referencingMethods[i].Id;
                if (i != referencingMethods.Count - 1)
                {
                    combinedMethodKeyWithBars += "|";
                }
            }

            return combinedMethodKeyWithBars;
        }

        public String CombinedReferenceMethodText
        {
            get
            {
                if (GetReferencingMethods() == null)
                {
                    return null;
                }
                else 
                {
                    return MakeCombinedText(GetReferencingMethods());
                }
            }
        }

        /// <summary>
        /// ObjectNameKeys are used to store references for future use.
        /// This string should be compared directly to existing OltsReferenceData
        /// objects to determine which method(s) they contain.  This is to be preferred
        /// to the API provided by ReferencingMethods or ReferencingMethod objects.
        /// </summary>
        public String ObjectNameKey
        {
            get 
            {
                // "NONE" is only returned when the list is null. An empty list gives an empty
                // string.
                if (GetReferencingMethods() == null)
                {
                    return "NONE";
                }
                else 
                {
                    return MakeStringKey(GetReferencingMethods());
                }
            }
        }


        /// <summary>
        /// The serial number of the OLTS that was used when obtaining these 
        /// test results.
        /// </summary>
        public String OltsSerialNumber
        {
            get
            {
                return _oltsSerialNumber;
            }
            set
            {
                _oltsSerialNumber = value ?? String.Empty;
            }
        }
        /// <summary>
        /// These are the ReferencingMethods that any objects
        /// for which this OltsReferenceData object were used to
        /// reference.  By default there could be multiple ReferencingMethods
        /// created.
        /// 
        /// The last referencing method is always stored in _referencingMethod.
        /// All referencing methods are stored in _referencingMethodList.
        /// </summary>
        public ReferencingMethod ReferencingMethod
        {
            get
            {
                return _referencingMethod;
            }

            // The last method set is kept as current. The list keeps each method once, in the
            // order it was first set.
            set 
            {
                _referencingMethod = value;
                if (!_referencingMethodList.Contains(value))
                {
                    _referencingMethodList.Add(value);
                }
            }
        }

        /// <summary>
        /// ReferencingMethodList stores all 
        /// referencing methods that this object has been applied to.
        /// </summary>
        public List<ReferencingMethod> ReferencingMethodList
        {
            get { return _referencingMethodList; }
            set { _referencingMethodList = value; }
        }

        /// <summary>
        /// Key value store for the calculated Loss
        /// </summary>
        public Dictionary<String, PowerTestData> Loss { get; set; }

        /// <summary>
        /// Key value store for the calculated ORL Loss
        /// Bottom Reference
        /// </summary>
        public Dictionary<String, ORLTestData> MinOrlLoss { get; set; }

        /// <summary>
        /// Key value store for the calculated ORL Loss
        /// Top Reference
        /// </summary>
        public Dictionary<String, ORLTestData> MaxOrlLoss { get; set; }

        /// <summary>
        /// Key value store for the calculated length data
        /// </summary>
        public Dictionary<String, LengthTestData> Length { get; set; }

        /// <summary>
        /// Returns the later of the first loss timestamp and the first minimum ORL timestamp. If
        /// neither exists it returns DateTime.MinValue.
        /// </summary>
        public DateTime ReferenceTimeStamp
        {
            get
            {
                DateTime timeStamp = DateTime.MinValue;
                List<PowerTestData> losses = GetLosses();
                if (losses != null && losses.Count > 0)
                {
                    timeStamp = losses[0].TimeStamp;
                }

                List<ORLTestData> orls = GetMinORLLosses();
                if (orls != null && orls.Count > 0)
                {
                    if (orls[0].TimeStamp > timeStamp)
                    {
                        timeStamp = orls[0].TimeStamp;
                    }
                }

                return timeStamp;
            }
        }

        /// <summary>
        /// Because ORLs are both forward and backward
        /// we cannot rely on the wavelengths from our
        /// minimum and maximum calibration values to
        /// match up.  Instead we need to do a more targeted
        /// substitution of the correct wavelengths that
        /// match our expected direction.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ORLTestData GetNormalizedResult(ORLTestData data)
        {
            ORLTestData maxData = null;
            foreach (ORLTestData test in GetMaxORLLosses() ?? new List<ORLTestData>())
            {
                // Wavelengths are truncated to int before comparing, so 1310.4 and 1310.9 match.
                // The first max entry that matches is taken.
                if ((int)test.Wavelength == (int)data.Wavelength && test.TestDirection == data.TestDirection)
                {
                    maxData = test;
                    break;
                }
            }

            ORLTestData minData = null;
            foreach (ORLTestData test in GetMinORLLosses() ?? new List<ORLTestData>())
            {
                // There is no break here, so the last matching min entry wins.
                if ((int)test.Wavelength == (int)data.Wavelength && test.TestDirection == data.TestDirection)
                {
                    minData = test;
                }
            }

            if (minData != null && maxData != null)
            {
                data.NormalizedReturnLoss = global::Gemini.Olts.Convert.CalculateOrl(data.OrlPowerMeasurement,
                    minData.OrlPowerMeasurement, maxData.OrlPowerMeasurement);
                // A NaN or infinite result is stored as -1.0 so callers receive a finite sentinel
                // value.
                if (double.IsNaN(data.NormalizedReturnLoss))
                {
                    data.NormalizedReturnLoss = -1.0;
                }

                if (double.IsInfinity(data.NormalizedReturnLoss))
                {
                    data.NormalizedReturnLoss = -1.0;
                }

                data.MaxOrlReference = maxData.OrlPowerMeasurement;
                data.MinOrlReference = minData.OrlPowerMeasurement;
            }

            return data;
        }

        /// <summary>
        /// Returns a List of TestMethods that have stale references based
        /// upon the given time span and for the enumberable test
        /// methods provided.
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <param name="testMethods"></param>
        /// <returns></returns>
        public IList<TestMethod> GetTestsWithStaleReferences(TimeSpan timeSpan, IEnumerable<TestMethod> testMethods)
        {
            if (testMethods == null)
            {
                return null;
            }

            List<TestMethod> missingRefs = new List<TestMethod>();

            foreach (TestMethod testMethod in testMethods)
            {

                if (testMethod != TestMethod.ORL)
                {
                    // An empty or null Loss leaves MinValue, which makes the test stale for any
                    // span of realistic length.
                    DateTime lossReference = DateTime.MinValue;
                    if (Loss != null && Loss.Count > 0)
                    {
                        lossReference = GetLosses()[0].TimeStamp;
                    }

                    // Age is measured against local DateTime.Now, so timestamps are expected in
                    // local time.
                    if (DateTime.Now.Subtract(lossReference) > timeSpan)
                    {
                        missingRefs.Add(testMethod);
                    }
                }

                if (testMethod == TestMethod.ORL)
                {
                    DateTime orlReference = DateTime.MinValue;
                    if (MinOrlLoss != null && MinOrlLoss.Count > 0)
                    {
                        orlReference = GetMinORLLosses()[0].TimeStamp;
                    }

                    if (DateTime.Now.Subtract(orlReference) > timeSpan)
                    {
                        missingRefs.Add(testMethod);
                    }
                }
            }

            if (missingRefs.Count == 0)
            {
                return null;
            }
            else 
            { 
                return missingRefs;
            }
        }


        /// <summary>
        /// When we want to save off a valid OltsReferenceData object
        /// and still prefer to use it for Referencing, we need to 
        /// merge the new data onto our existing data.
        /// </summary>
        /// <param name="dataToBeMergedOntoUs"></param>
        /// <returns></returns>
        public OltsReferenceData MergeReferenceData(OltsReferenceData dataToBeMergedOntoUs)
        {
            if (dataToBeMergedOntoUs == null)
            {
                return this;
            }

            // ORL is copied only when both min and max exist. Calling HasORL on the incoming
            // object may null out its ORL dictionaries.
            if (dataToBeMergedOntoUs.HasORL())
            {
                MinOrlLoss = dataToBeMergedOntoUs.MinOrlLoss;
                MaxOrlLoss = dataToBeMergedOntoUs.MaxOrlLoss;
            }

            // Length is replaced together with Loss, even if the incoming Length is null. The
            // dictionaries are shared by reference, not copied.
            if (dataToBeMergedOntoUs.HasLoss())
            {
                Loss = dataToBeMergedOntoUs.Loss;
                Length = dataToBeMergedOntoUs.Length;
            }

            // The incoming method is appended to our method list, which changes this object's
            // keys.
            if (dataToBeMergedOntoUs.ReferencingMethod != null)
            {
                ReferencingMethod = dataToBeMergedOntoUs.ReferencingMethod;
            }
            return this;
        }

        /// <summary>
        /// Verify that optional tests contain required references.
        /// </summary>
        /// <returns></returns>
        public IList<TestMethod> TestMethodsNotYetReferencedFor(TestSetup testSetup)
        {
            List<TestMethod> testMethodsNotYetReferenced = new List<TestMethod>();

            // A missing loss reference is reported under the setup's own test method. A missing
            // ORL reference is reported as TestMethod.ORL.
            if (testSetup.RunOLTSTest)
            {
                if (Loss == null || Loss.Count == 0)
                {
                    testMethodsNotYetReferenced.Add(testSetup.TestMethod);
                }
            }

            if (testSetup.RunORLTest)
            {
                if (MinOrlLoss == null || MinOrlLoss.Count == 0)
                {
                    testMethodsNotYetReferenced.Add(TestMethod.ORL);
                }
            }

            return testMethodsNotYetReferenced;
        }

        /// <summary>
        /// This is less than ideal.  We should have the OLTS tell us if
        /// references are available.  We do not have a way to do that right
        /// now due to API lag in the OLTS firmware.
        /// </summary>
        /// <param name="testTypes"></param>
        /// <returns></returns>
        public bool SupportsTestTypes(TestTypes testTypes)
        {
            if ((testTypes & TestTypes.Length) != 0)
            {
                if (Length == null || Length.Count == 0)
                {
                    return false;
                }
            }

            if ((testTypes & TestTypes.Orl) != 0)
            {
                if (MinOrlLoss == null || MinOrlLoss.Count == 0)
                {
                    return false;
                }
            }

            if ((testTypes & TestTypes.Orl) != 0)
            {
                if (MaxOrlLoss == null || MaxOrlLoss.Count == 0)
                {
                    return false;
                }
            }

            // For LOSS only a null dictionary fails; an empty Loss still passes this check.
            if ((testTypes & TestTypes.Olts) != 0)
            {
                if (Loss == null)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Keeps the single newest reference per MakeReferenceKey value. The order of the result
        /// follows the first appearance of each key.
        /// </summary>
        public static IList<OltsReferenceData> CullObsoleteReferences(IEnumerable<OltsReferenceData> references)
        {
            if (references == null)
            {
                return new List<OltsReferenceData>();
            }
            List<OltsReferenceData> referenceCopy = new List<OltsReferenceData>(references);
            List<OltsReferenceData> culledReferences = new List<OltsReferenceData>();
            List<String> referenceNameKeys = new List<String>();

            foreach (OltsReferenceData reference in references)
            {
                String key = reference.MakeReferenceKey();
                if (!referenceNameKeys.Contains(key))
                {
                    referenceNameKeys.Add(key);
                }
            }

            foreach (String key in referenceNameKeys)
            {
                int indexOfNewestMatch = -1;
                DateTime mostRecentReferenceTime = DateTime.MinValue;

                for (int i = 0; i < referenceCopy.Count; i++)
                {
                    // A length of 10000 makes this a full ordinal comparison for any realistic
                    // key.
                    if (String.CompareOrdinal(referenceCopy[i].MakeReferenceKey(), 0, key, 0, 10000) == 0)
                    {
                        // The comparison is strict, so an entry whose timestamp is MinValue is
                        // never picked. A key whose entries all lack readings is dropped.
                        if (referenceCopy[i].ReferenceTimeStamp > mostRecentReferenceTime)
                        {
                            mostRecentReferenceTime = referenceCopy[i].ReferenceTimeStamp;
                            indexOfNewestMatch = i;
                        }
                    }
                }

                if (indexOfNewestMatch > -1)
                {
                    culledReferences.Add(referenceCopy[indexOfNewestMatch]);
                }
            }

            return culledReferences;
        }
    }
}
