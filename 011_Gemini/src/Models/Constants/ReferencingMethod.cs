using Foundation.Utils.Collections;
using Gemini.Shared;
using System;
using System.Collections.Generic;

namespace Gemini.Models.Constants
{
    public class ReferencingMethod : IAFLNamedObject
    {
        #region private properties

        private ITranslationService _translator;

        #endregion
        public static ReferencingMethod ForId(String id)
        {
            return Values.Find(x => x.Id == id);
        }

        // Constructors for the ReferencingMethod class
        public ReferencingMethod(String id, TranslationKeys.Key key)
        {
            Id = id;
            Key = key;
            try
            {
                _translator = CommonServiceLocator.ServiceLocator.Current.GetInstance<ITranslationService>();
                Text = _translator.GetText(key);
            }
            catch (Exception)
            {
                Text = "No String";
            }
        }

        #region public properties

        // string ID that might be stored in the database as the preferred referencing method
        public String Id { get; private set; }

        // display text for the application UI
        public String Text { get; set; }

        // translation table key for this referencing method
        public TranslationKeys.Key Key { get; private set; }

        #endregion


        #region public methods

        public override string ToString()
        {
            if (_translator != null)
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

        public TestMethod GetMatchingTestMethod(string referenceID)
        {
            switch (referenceID)
            {
                case "ONE_JUMPER":
                case "ONE_JUMPER_MODIFIED":
                case "SINGLE_ENGINE_MM_ONE_JUMPER":
                case "SINGLE_ENGINE_SM_ONE_JUMPER":
                case "DUAL_ENGINE_MM_ONE_JUMPER":
                case "DUAL_ENGINE_SM_ONE_JUMPER":
                    return TestMethod.ONE_JUMPER;
                case "TWO_JUMPER":
                case "DUAL_ENGINE_MM_TWO_JUMPER":
                case "DUAL_ENGINE_SM_TWO_JUMPER":
                    return TestMethod.TWO_JUMPER;
                case "THREE_JUMPER":
                case "DUAL_ENGINE_MM_THREE_JUMPER":
                case "DUAL_ENGINE_SM_THREE_JUMPER":
                case "THREE_JUMPER_MPO_DMM":
                    return TestMethod.THREE_JUMPER;
                case "THREE_JUMPER_MPO":
                case "THREE_JUMPER_MPO_DCQ":
                case "THREE_JUMPER_MPO_DSM":
                    return TestMethod.THREE_JUMPER_MPO;
                case "SINGLE_ENGINE_ORL_APC":
                case "SINGLE_ENGINE_ORL_UPC":
                    return TestMethod.ORL;
                case "SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER":
                case "SE_BD_SM_MM_EQ_1J":
                    return TestMethod.SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER;
                case "ONE_JUMPER_MPO_DCQ":
                case "ONE_JUMPER_MPO_DMM":
                case "ONE_JUMPER_MPO_DSM":
                    return TestMethod.ONE_JUMPER_MPO;
                case "SELF_REFERENCE":
                    return TestMethod.SELF_REFERENCE;
                default:
                    return TestMethod.NONE;
            }
        }

        #endregion

        #region properties

        public bool IsOrlReference
        {
            get
            {
                if (this == (SINGLE_ENGINE_ORL_UPC) || this == (SINGLE_ENGINE_ORL_APC))
                { return true; }
                return false;
            }
        }

        public bool IsLossReference
        {
            get { return !IsOrlReference; }
        }


        #endregion

        #region IAFLNamedObject implementation

        public String ObjectNameKey
        {
            get { return Id; }
        }

        #endregion
        public override bool Equals(System.Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ReferencingMethod p = null;
            p = obj as ReferencingMethod;

            if (p == null)
            {
                return false;
            }

            if (String.CompareOrdinal(this.Id, 0, p.Id, 0, 10000) != 0)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        public static bool operator ==(ReferencingMethod referencingMethod1,
       ReferencingMethod referencingMethod2)
        {
            if (System.Object.Equals(referencingMethod1, null) && System.Object.Equals(referencingMethod2, null))
            {
                return true;
            }
            if (System.Object.Equals(referencingMethod1, null))
            {
                return false;
            }

            return referencingMethod1.Equals(referencingMethod2);
        }

        public static bool operator !=(ReferencingMethod referencingMethod1,
            ReferencingMethod referencingMethod2)
        {
            if (System.Object.Equals(referencingMethod1, null) && System.Object.Equals(referencingMethod2, null))
            {
                return false;
            }

            if (System.Object.Equals(referencingMethod1, null))
            {
                return true;
            }
            return !referencingMethod1.Equals(referencingMethod2);
        }

        #region public statics

        // constant values - THESE ARE SHARED BY IOS. ADD ANY VALUES .AT THE END. DO NOT EDIT EXISTING VALUES> 
        // definition of all possible referencing methods
        public static readonly ReferencingMethod NONE = new ReferencingMethod("NONE", TranslationKeys.Key.TRANSLATION_NONE);

        public static readonly ReferencingMethod ONE_JUMPER = new ReferencingMethod("ONE_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_ONECORD);
        public static readonly ReferencingMethod TWO_JUMPER = new ReferencingMethod("TWO_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_TWOCORD);
        public static readonly ReferencingMethod THREE_JUMPER = new ReferencingMethod("THREE_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_THREECORD);
        public static readonly ReferencingMethod THREE_JUMPER_MPO = new ReferencingMethod("THREE_JUMPER_MPO", TranslationKeys.Key.TRANSLATION_REFMETHOD_THREECORDMPO);
        public static readonly ReferencingMethod THREE_JUMPER_MPO_DCQ = new ReferencingMethod("THREE_JUMPER_MPO_DCQ", TranslationKeys.Key.TRANSLATION_REFMETHOD_THREECORDMPODCQ);
        public static readonly ReferencingMethod ONE_JUMPER_MODIFIED = new ReferencingMethod("ONE_JUMPER_MODIFIED", TranslationKeys.Key.TRANSLATION_REFMETHOD_ONECORDMOD);
        public static readonly ReferencingMethod SINGLE_ENGINE_ORL_APC = new ReferencingMethod("SINGLE_ENGINE_ORL_APC", TranslationKeys.Key.TRANSLATION_REFMETHOD_ORL_APC);
        public static readonly ReferencingMethod SINGLE_ENGINE_ORL_UPC = new ReferencingMethod("SINGLE_ENGINE_ORL_UPC", TranslationKeys.Key.TRANSLATION_REFMETHOD_ORL_UPC);
        public static readonly ReferencingMethod SINGLE_ENGINE_MM_ONE_JUMPER = new ReferencingMethod("SINGLE_ENGINE_MM_ONE_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_MM_ONECORD);
        public static readonly ReferencingMethod SINGLE_ENGINE_SM_ONE_JUMPER = new ReferencingMethod("SINGLE_ENGINE_SM_ONE_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_SM_ONECORD);
        public static readonly ReferencingMethod DUAL_ENGINE_MM_ONE_JUMPER = new ReferencingMethod("DUAL_ENGINE_MM_ONE_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_MM_ONECORD);
        public static readonly ReferencingMethod DUAL_ENGINE_SM_ONE_JUMPER = new ReferencingMethod("DUAL_ENGINE_SM_ONE_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_SM_ONECORD);
        public static readonly ReferencingMethod ONE_JUMPER_MPO_DCQ = new ReferencingMethod("ONE_JUMPER_MPO_DCQ", TranslationKeys.Key.TRANSLATION_REFMETHOD_ONECORDMPO);
        public static readonly ReferencingMethod ONE_JUMPER_MPO_DMM = new ReferencingMethod("ONE_JUMPER_MPO_DMM", TranslationKeys.Key.TRANSLATION_REFMETHOD_ONECORDMPODMM);
        public static readonly ReferencingMethod ONE_JUMPER_MPO_DSM = new ReferencingMethod("ONE_JUMPER_MPO_DSM", TranslationKeys.Key.TRANSLATION_REFMETHOD_ONECORDMPODSM);
        public static readonly ReferencingMethod SELF_REFERENCE = new ReferencingMethod("SELF_REFERENCE", TranslationKeys.Key.TRANSLATION_REFMETHOD_SELFREFERENCE);
        public static readonly ReferencingMethod DUAL_ENGINE_MM_THREE_JUMPER = new ReferencingMethod("DUAL_ENGINE_MM_THREE_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_MM_THREECORD);
        public static readonly ReferencingMethod DUAL_ENGINE_SM_THREE_JUMPER = new ReferencingMethod("DUAL_ENGINE_SM_THREE_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_SM_THREECORD);
        public static readonly ReferencingMethod THREE_JUMPER_MPO_DMM = new ReferencingMethod("THREE_JUMPER_MPO_DMM", TranslationKeys.Key.TRANSLATION_REFMETHOD_THREECORDMPODMM);
        public static readonly ReferencingMethod THREE_JUMPER_MPO_DSM = new ReferencingMethod("THREE_JUMPER_MPO_DSM", TranslationKeys.Key.TRANSLATION_REFMETHOD_THREECORDMPODSM);
        public static readonly ReferencingMethod DUAL_ENGINE_MM_TWO_JUMPER = new ReferencingMethod("DUAL_ENGINE_MM_TWO_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_TWOCORD);
        public static readonly ReferencingMethod DUAL_ENGINE_SM_TWO_JUMPER = new ReferencingMethod("DUAL_ENGINE_SM_TWO_JUMPER", TranslationKeys.Key.TRANSLATION_REFMETHOD_TWOCORD);
        public static readonly ReferencingMethod SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER = new ReferencingMethod("SE_BD_SM_MM_EQ_1J", TranslationKeys.Key.TRANSLATION_REFMETHOD_SINGLEENGINE); 
        // numbers associated with referencing methods for SOR file header
        public static readonly Dictionary<ReferencingMethod, int> VideoNumberDictionary =
            new Dictionary<ReferencingMethod, int>
            {
                {ONE_JUMPER, 1},
                {TWO_JUMPER, 2},
                {THREE_JUMPER, 3},
                {THREE_JUMPER_MPO, 4},
                {ONE_JUMPER_MODIFIED, 5},
                {SINGLE_ENGINE_ORL_APC, 6},
                {SINGLE_ENGINE_ORL_UPC, 7},
                //FIBERQA-6185 ORLTruth new videoNumbers
                {SINGLE_ENGINE_BIDIR_SM_MM_EQUIVALENT_ONE_JUMPER, 8},

                //FIBERQA-4410 MultiAsic new videoNumbers
                {SINGLE_ENGINE_MM_ONE_JUMPER, 9},
                {SINGLE_ENGINE_SM_ONE_JUMPER, 10},
                {THREE_JUMPER_MPO_DCQ, 11},
                {DUAL_ENGINE_MM_ONE_JUMPER,12},
                {DUAL_ENGINE_SM_ONE_JUMPER, 13},
                {ONE_JUMPER_MPO_DCQ, 14},
                {ONE_JUMPER_MPO_DMM, 15},
                {ONE_JUMPER_MPO_DSM, 16},
                {SELF_REFERENCE, 17},       // SELF_REFERENCE gets added to the bottom of the list
                {DUAL_ENGINE_MM_THREE_JUMPER, 18},
                {DUAL_ENGINE_SM_THREE_JUMPER, 19},
                {THREE_JUMPER_MPO_DMM, 20},
                {THREE_JUMPER_MPO_DSM, 21},
                {DUAL_ENGINE_MM_TWO_JUMPER, 22},
                {DUAL_ENGINE_SM_TWO_JUMPER, 23},
            };

        // list off all values supported by the application
        public static readonly List<ReferencingMethod> Values = new List<ReferencingMethod>
        {
            ONE_JUMPER,
            TWO_JUMPER,
            THREE_JUMPER,
            THREE_JUMPER_MPO,
          
            ONE_JUMPER_MODIFIED,
            SINGLE_ENGINE_ORL_APC,
            SINGLE_ENGINE_ORL_UPC,
            SELF_REFERENCE,
        };

        #endregion

    }
}
