/*
 * Defines a fixed set of test method instances, each with an Id and a translation key, plus
 * helpers that match them to ReferencingMethod values and turn lists of them into pipe-joined
 * strings and back. The instances exist only as static fields; each one's constructor resolves the
 * translation service and stores the translated Text, and ToString refreshes that text. Equality
 * and the == and != operators compare Ids, not references. GetTestMethodSetKey encodes a list as
 * Ids and DecodeMethodSetKey reverses it through ForId, which searches only Values, so only
 * methods in that list survive the round trip.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Models.Constants
{
    public class TestMethod
    {
        /// <summary>
        /// Distinct for every instance; it drives equality, hashing, set keys and the ForId lookup.
        /// </summary>
        public readonly string Id;

        /// <summary>
        /// Public and mutable: set by the constructor and rewritten by every ToString when a
        /// translator was resolved, and "No string" when translation failed.
        /// </summary>
        public string Text;

        //use when newer language needs to be set based on current localization changes
        public readonly TranslationKeys.Key Key;

        //when localized strings change use the translator to set language
        private Gemini.Shared.ITranslationService _translator;

        #region Snapshot

        /// <summary>
        /// Not in Values, so ForId("None") returns null; IsSupportedBy pairs it only with
        /// ReferencingMethod.NONE.
        /// </summary>
        public static readonly TestMethod NONE = new TestMethod("None", TranslationKeys.Key.TRANSLATION_NONE);


        /// <summary>
        /// Static fields initialize in textual order, and each constructor here calls the service
        /// locator during that type initialization.
        /// </summary>
        public static readonly TestMethod ONE_JUMPER = new TestMethod("TIA_526_7_A_1", TranslationKeys.Key.TRANSLATION_TESTMETHOD_ONECORD);

        // Deprecated
        public static readonly TestMethod TWO_JUMPER = new TestMethod("TIA_526_7_A_2", TranslationKeys.Key.TRANSLATION_TESTMETHOD_TWOCORD);
        public static readonly TestMethod THREE_JUMPER = new TestMethod("TIA_526_7_A_3", TranslationKeys.Key.TRANSLATION_TESTMETHOD_THREECORD);
        public static readonly TestMethod THREE_JUMPER_MPO = new TestMethod("Three_Jumper", TranslationKeys.Key.TRANSLATION_TESTMETHOD_THREECORDMPO);
        // End deprecated

        public static readonly TestMethod ONE_JUMPER_MODIFIED = new TestMethod("One_Jumper", TranslationKeys.Key.TRANSLATION_TESTMETHOD_ONEJUMPER);

        //"Optical return loss"
        public static readonly TestMethod ORL = new TestMethod("ORL", TranslationKeys.Key.TRANSLATION_TESTMETHOD_OPTICALRETURNLOSS);

        public static readonly TestMethod SELF_REFERENCE = new TestMethod("Self_Reference", TranslationKeys.Key.TRANSLATION_TESTMETHOD_SELFREFERENCE);

        public static readonly TestMethod SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER = new TestMethod("SE_BD_SM_MM_EQ_1J", TranslationKeys.Key.TRANSLATION_TESTMETHOD_SINGLEENGINEDCQ);
        // Unknown why these are not in snapshot
        public static readonly TestMethod MANUAL_ORL = new TestMethod("MANUAL_ORL", TranslationKeys.Key.TRANSLATION_TESTMETHOD_MANUALORL);
        /// <summary>
        /// MANUAL_ORL and MANUAL_OLTS match no branch in IsSupportedBy, so they support no
        /// referencing method and GetMatchingReferencingMethod returns NONE for them.
        /// </summary>
        public static readonly TestMethod MANUAL_OLTS = new TestMethod("MANUAL_OLTS", TranslationKeys.Key.TRANSLATION_TESTMETHOD_MANUALOLTS);

        /// <summary>
        /// Together with THREE_JUMPER_MPO, this is one of the two instances IsMpo reports as MPO.
        /// </summary>
        public static readonly TestMethod ONE_JUMPER_MPO = new TestMethod("One_Jumper_MPO", TranslationKeys.Key.TRANSLATION_TESTMETHOD_ONECORDMPO);

        #endregion Snapshot

        /// <summary>
        /// Declared after the instances it lists; moved above them, it would be filled with nulls,
        /// since static fields initialize in order. It holds seven of the twelve instances: NONE,
        /// ONE_JUMPER_MODIFIED, SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER, MANUAL_ORL and
        /// MANUAL_OLTS are left out, so ForId cannot find them.
        /// </summary>
        public static readonly List<TestMethod> Values = new List<TestMethod> {
            ONE_JUMPER,
            TWO_JUMPER,
            THREE_JUMPER,
            THREE_JUMPER_MPO,
            ONE_JUMPER_MPO,
            ORL,
            SELF_REFERENCE
        };

        /// <summary>
        /// Private, so only the static fields above create instances.
        /// </summary>
        private TestMethod(string id, TranslationKeys.Key key)
        {
            Id = id;
            Key = key;

            try
            {
                // If resolving the service throws, _translator stays null and ToString never
                // retries; if only GetText throws, the translator is kept and later ToString calls
                // try again.
                _translator = ServiceLocator.Current.GetInstance<Gemini.Shared.ITranslationService>();
                Text = _translator.GetText(key);
            }
            catch (Exception)
            {
                Text = "No string"; //used as the service locator is not available on main activity
            }
        }

        public override string ToString()
        {
            // With a translator, every call re-reads the text for Key, so a language change shows
            // up on the next call; without one, the Text set at construction is returned.
            if(_translator != null)
            {
                try
                {
                    Text = _translator.GetText(Key);
                }
                catch (Exception)
                {
                    Text = "No string";
                }
            }

            return Text;
        }
        
        public bool IsMpo()
        {
            // Uses the overloaded ==, so it matches by Id.
            return (this == THREE_JUMPER_MPO || this == ONE_JUMPER_MPO);
        }

        public bool IsSupportedBy(IEnumerable<ReferencingMethod> referencingMethods)
        {
            // Null or empty gives false; otherwise the result is true as soon as any one element
            // supports this method.
            if (referencingMethods == null)
            {
                return false;
            }

            foreach (ReferencingMethod method in referencingMethods)
            {
                if (IsSupportedBy(method))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// This checks to see if a testMethod is compatible with a ReferencingMethod.
        /// </summary>
        /// <param name="referencingMethod"></param>
        /// <returns></returns>
        public bool IsSupportedBy(ReferencingMethod referencingMethod)
        {
            if (referencingMethod == null)
            {
                return false;
            }
            // Each instance has its own accepted set; ONE_JUMPER and ONE_JUMPER_MODIFIED below
            // accept the same four referencing methods.
            if (this == NONE)
            {
                return (referencingMethod == ReferencingMethod.NONE);
            }
            if (this == ONE_JUMPER)
            {
                return (
                    referencingMethod == ReferencingMethod.ONE_JUMPER ||
                    referencingMethod == ReferencingMethod.ONE_JUMPER_MODIFIED ||
                    referencingMethod == ReferencingMethod.SINGLE_ENGINE_MM_ONE_JUMPER ||
                    referencingMethod == ReferencingMethod.SINGLE_ENGINE_SM_ONE_JUMPER);
            }
            if (this == ONE_JUMPER_MODIFIED)
            {
                return (
                    referencingMethod == ReferencingMethod.ONE_JUMPER ||
                    referencingMethod == ReferencingMethod.ONE_JUMPER_MODIFIED ||
                    referencingMethod == ReferencingMethod.SINGLE_ENGINE_MM_ONE_JUMPER ||
                    referencingMethod == ReferencingMethod.SINGLE_ENGINE_SM_ONE_JUMPER);
            }
            if (this == TWO_JUMPER)
            {
                return (referencingMethod == ReferencingMethod.TWO_JUMPER);
            }
            if (this == THREE_JUMPER)
            {
                return (referencingMethod == ReferencingMethod.THREE_JUMPER);
            }
            if (this == THREE_JUMPER_MPO)
            {
                return (referencingMethod == ReferencingMethod.THREE_JUMPER_MPO);
            }
            if (this == ONE_JUMPER_MPO)
            {
                return (referencingMethod == ReferencingMethod.ONE_JUMPER_MPO_DCQ || referencingMethod == ReferencingMethod.ONE_JUMPER_MPO_DMM || referencingMethod == ReferencingMethod.ONE_JUMPER_MPO_DSM);
            }
            // ORL is supported by both the APC and the UPC single-engine variants.
            if (this == ORL)
            {
                return (referencingMethod == ReferencingMethod.SINGLE_ENGINE_ORL_APC || referencingMethod == ReferencingMethod.SINGLE_ENGINE_ORL_UPC);
            }
            // This test method accepts only its own same-named referencing method.
            if (this == SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER)
            {
                return (referencingMethod == ReferencingMethod.SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER);
            }
            if (this == SELF_REFERENCE)
            {
                return (referencingMethod == ReferencingMethod.SELF_REFERENCE);
            }
            // Reached by MANUAL_ORL, MANUAL_OLTS and any instance not named above.
            return false;
        }

        /// <summary>
        /// Returns the first referencing method, in priority order, that supports this test method
        /// </summary>
        /// <returns></returns>
        public ReferencingMethod GetMatchingReferencingMethod()
        {
            // NONE is returned when no check below passes, for example for MANUAL_OLTS or for NONE
            // itself.
            ReferencingMethod matchingMethod = ReferencingMethod.NONE;
            // Checks run in a fixed priority and the first supported one wins. For
            // ONE_JUMPER_MODIFIED the ONE_JUMPER check already passes, so it returns ONE_JUMPER
            // rather than ONE_JUMPER_MODIFIED.
            if (IsSupportedBy(ReferencingMethod.ONE_JUMPER))
            {
                matchingMethod = ReferencingMethod.ONE_JUMPER;
            }
            else if (IsSupportedBy(ReferencingMethod.ONE_JUMPER_MODIFIED))
            {
                matchingMethod = ReferencingMethod.ONE_JUMPER_MODIFIED;
            }
            else if (IsSupportedBy(ReferencingMethod.TWO_JUMPER))
            {
                matchingMethod = ReferencingMethod.TWO_JUMPER;
            }
            else if (IsSupportedBy(ReferencingMethod.THREE_JUMPER))
            {
                matchingMethod = ReferencingMethod.THREE_JUMPER;
            }
            else if (IsSupportedBy(ReferencingMethod.THREE_JUMPER_MPO))
            {
                matchingMethod = ReferencingMethod.THREE_JUMPER_MPO;
            }
            else if (IsSupportedBy(ReferencingMethod.ONE_JUMPER_MPO_DCQ) || IsSupportedBy(ReferencingMethod.ONE_JUMPER_MPO_DMM) || IsSupportedBy(ReferencingMethod.ONE_JUMPER_MPO_DSM))
            {
                // Any of the three one-jumper MPO variants maps to DCQ.
                matchingMethod = ReferencingMethod.ONE_JUMPER_MPO_DCQ;
            }
            else if (IsSupportedBy(ReferencingMethod.SINGLE_ENGINE_ORL_UPC))
            {
                // UPC is tested before APC, so ORL, which accepts both, yields
                // SINGLE_ENGINE_ORL_UPC.
                matchingMethod = ReferencingMethod.SINGLE_ENGINE_ORL_UPC;
            }
            else if (IsSupportedBy(ReferencingMethod.SINGLE_ENGINE_ORL_APC))
            {
                matchingMethod = ReferencingMethod.SINGLE_ENGINE_ORL_APC;
            }
            else if (IsSupportedBy(ReferencingMethod.SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER))
            {
                // SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER is selected here for its
                // same-named test method.
                matchingMethod = ReferencingMethod.SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER;
            }
            else if (IsSupportedBy(ReferencingMethod.ONE_JUMPER_MPO_DCQ))
            {
                matchingMethod = ReferencingMethod.ONE_JUMPER_MPO_DCQ;
            }
            else if (IsSupportedBy(ReferencingMethod.SELF_REFERENCE))
            {
                matchingMethod = ReferencingMethod.SELF_REFERENCE;
            }
            return matchingMethod;
        }

        public List<ReferencingMethod> GetAvailableReferencingMethods()
        {
            // The same eight entries whatever the instance, not filtered by IsSupportedBy, and a
            // new list on each call, so callers may change it freely.
            return new List<ReferencingMethod> {
                ReferencingMethod.ONE_JUMPER,
                ReferencingMethod.TWO_JUMPER,
                ReferencingMethod.THREE_JUMPER,
                ReferencingMethod.THREE_JUMPER_MPO,
                ReferencingMethod.ONE_JUMPER_MPO_DCQ,
                ReferencingMethod.SINGLE_ENGINE_ORL_APC,
                ReferencingMethod.SINGLE_ENGINE_ORL_UPC,
                ReferencingMethod.SELF_REFERENCE
            };
        }

        /// <summary>
        /// Returns the index of the selected method used to display a selected item
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        public static int GetIndexForMethod(IList<ReferencingMethod> methods, ReferencingMethod method)
        {
            if (methods == null)
            {
                return -1;
            }
            // Linear search using ==, returning the first match; a null list or no match gives -1.
            // For example [ONE_JUMPER, TWO_JUMPER] searched for TWO_JUMPER gives 1.
            for (int i = 0; i < methods.Count; i++)
            {
                if (methods[i] == method)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns a Key that best approximates the set of test methods for the given test.
        /// </summary>
        /// <param name="testMethods"></param>
        /// <returns></returns>
        public static String GetTestMethodSetKey(IEnumerable<TestMethod> testMethods)
        {
            string setKey = string.Empty;

            // A null or empty input gives an empty string, not null.
            if (testMethods == null)
            {
                return setKey;
            }

            var testMethodList = testMethods.ToList();

            if (testMethodList.Count == 0)
            {
                return setKey;
            }

            // Null entries are skipped; for example [ONE_JUMPER, null, ORL] gives
            // "TIA_526_7_A_1|ORL".
            List<string> methodIDs = testMethodList.Where(x => x != null).Select(x => x.Id).ToList();
            setKey = string.Join("|", methodIDs);

            return setKey;
        }

        /// <summary>
        /// Returns a pipe delimited string of test method display Strings.
        /// </summary>
        /// <param name="testMethods"></param>
        /// <returns></returns>
        public static String GetTestMethodsDisplay(IEnumerable<TestMethod> testMethods)
        {
            string display = string.Empty;

            if (testMethods == null)
            {
                return display;
            }

            var testMethodList = testMethods.ToList();

            if (testMethodList.Count == 0)
            {
                return display;
            }

            // A null first element makes the whole result empty, while later nulls are only
            // skipped: [null, ORL] gives "" but [ORL, null] gives ORL's Text.
            if (testMethodList[0] == null)
            {
                return display;
            }

            // Reads the Text field rather than calling ToString, so it shows the text as last
            // refreshed.
            List<string> methodText = testMethodList.Where(x => x != null).Select(x => x.Text).ToList();
            display = string.Join("|", methodText);

            return display;
        }

        /// <summary>
        /// Returns a List of test methods from a assembled methodSetKey.
        /// </summary>
        /// <param name="testMethodsKey"></param>
        /// <returns></returns>
        public static IList<TestMethod> DecodeMethodSetKey(string testMethodsKey)
        {
            // Null or empty input returns null, not an empty list.
            if (string.IsNullOrEmpty(testMethodsKey))
            {
                return null;
            }

            // The Split below allows at most 1000 pieces; any further pipes stay inside the last
            // piece.
            List<TestMethod> decodedMethodList = new List<TestMethod>();

            // split string
            string[] methodIDs = testMethodsKey.Split(new char[] { '|' }, 1000);

            // for each, get TestMethod
            foreach (string methodID in methodIDs)
            {
                // Ids not in Values come back null and are dropped. For example
                // "TIA_526_7_A_1|One_Jumper|ORL" decodes to [ONE_JUMPER, ORL], and an unknown Id
                // in the string just shortens the result.
                TestMethod method = TestMethod.ForId(methodID);

                if (method != null)
                {
                    decodedMethodList.Add(method);
                }
            }

            return decodedMethodList;
        }

        /// <summary>
        /// Received tests are not in order by single end first, so this method sorts them
        /// into order for presentation
        /// </summary>
        public static IList<TestMethod> SortTestsForReferencingOrder(IList<TestMethod> incomingTests)
        {
            if (incomingTests == null)
            {
                return null;
            }

            IList<TestMethod> sortedTestMethods = new List<TestMethod>();

            // Works on a copy, so both passes read the same snapshot and the caller's list is left
            // as it is.
            incomingTests = incomingTests.ToList();

            // The first pass keeps every non-ORL entry in order, duplicates included; null entries
            // are kept too, since null != ORL is true.
            foreach (TestMethod test in incomingTests)
            {
                if (test != TestMethod.ORL)
                {
                    sortedTestMethods.Add(test);
                }
            }
            
            // Contains uses Equals, so the second pass adds only ORL, and only once however often
            // it appears. For example [ORL, ONE_JUMPER, ORL] gives [ONE_JUMPER, ORL].
            foreach (TestMethod test in incomingTests)
            {
                if (!sortedTestMethods.Contains(test))
                {
                    sortedTestMethods.Add(test);
                }
            }

            return sortedTestMethods;
        }

        public static TestMethod ForId(string id)
        {
            // Find returns null when no Id matches, null included.
            return Values.Find(x => x.Id == id);
        }

        #region Equals

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Casting to object makes this a reference null test instead of calling the overloaded
            // == operator.
            TestMethod other = obj as TestMethod;
            if ((object)other == null)
            {
                return false;
            }

            // Ordinal comparison of at most the first 10000 characters of each Id; equal Ids make
            // two instances equal even when they are different objects.
            return String.CompareOrdinal(this.Id, 0, other.Id, 0, 10000) == 0;
        }

        public override int GetHashCode()
        {
            // Hashes the same Id that Equals compares, so equal instances get equal hash codes.
            return this.Id.GetHashCode();
        }

        public static Boolean operator ==(TestMethod testMethod1, TestMethod testMethod2)
        {
            // Both null gives true, a null left with a non-null right gives false, and otherwise
            // Equals decides, which returns false for a null right.
            if (Object.Equals(testMethod1, null) && Object.Equals(testMethod2, null))
            {
                return true;
            }
            if (!Object.Equals(testMethod1, null))
            {
                return testMethod1.Equals(testMethod2);
            }
            return false;
        }

        public static Boolean operator !=(TestMethod testMethod1, TestMethod testMethod2)
        {
            // The exact negation of ==, case by case: both null gives false, and a null left with
            // a non-null right gives true.
            if (Object.Equals(testMethod1, null) && Object.Equals(testMethod2, null))
            {
                return false;
            }
            if (!Object.Equals(testMethod1, null))
            {
                return !testMethod1.Equals(testMethod2);
            }
            return true;
        }

        #endregion Equals
    }
}
