/*
 * Defines named MPO polarity constants, each tying an id and translation key to an MPOPolarity
 * value, with id lookup over Values and CustomValues. Text is translated through a service-located
 * ITranslationService at static initialization and refreshed in ToString, falling back to a fixed
 * string on any exception. MpoConnectionMapping builds its constants from these values.
 */
using Gemini.Olts;
using Gemini.Shared;
using System;
using System.Collections.Generic;

namespace Gemini.Models.Constants
{
    public class MpoPolarity
    {
        #region private properties

        private ITranslationService _translator;

        #endregion

        #region public properties

        public string Id { get; private set; }

        /// <summary>
        /// Unlike Id and Key, this setter is public, though ToString overwrites whatever is set
        /// whenever a translator was obtained.
        /// </summary>
        public string Text { get; set; }

        public TranslationKeys.Key Key { get; private set; }

        public MPOPolarity FoundationPolarity { get; private set; }

        #endregion

        /// <summary>
        /// Resolving the service and GetText sit in one try, so a failure in either leaves the
        /// fallback text. Only a failure in resolving leaves _translator null, which stops ToString
        /// from retrying.
        /// </summary>
        private MpoPolarity(string id,TranslationKeys.Key key, MPOPolarity foundationPolarity)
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
                Text =  "No String";
            }

            FoundationPolarity = foundationPolarity;
        }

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
      
        #region public values

        // Values
        public static readonly MpoPolarity NONE = new MpoPolarity("None", TranslationKeys.Key.TRANSLATION_NONE, MPOPolarity.None);
        /// <summary>
        /// UNKNOWN and UNIVERSAL appear in neither list, so ForId returns null for their ids.
        /// </summary>
        public static readonly MpoPolarity UNKNOWN = new MpoPolarity("Unknown", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_UNKNOWN, MPOPolarity.Unknown);
        public static readonly MpoPolarity UNIVERSAL = new MpoPolarity("Universal", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_UNKNOWN, MPOPolarity.CorningUniversal);
        public static readonly MpoPolarity CUSTOM = new MpoPolarity("Custom", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_CUSTOM, MPOPolarity.MethodA);

        public static readonly MpoPolarity A = new MpoPolarity("A",TranslationKeys.Key.TRANSLATION_MPO_POLARITY_A, MPOPolarity.MethodA);
        public static readonly MpoPolarity B = new MpoPolarity("B", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_B, MPOPolarity.MethodB);
        public static readonly MpoPolarity C = new MpoPolarity("C", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_C, MPOPolarity.MethodC);
        public static readonly MpoPolarity Base8 = new MpoPolarity("Base8", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_BASE8POLA, MPOPolarity.Base8);

        // Constants
        public static readonly List<MpoPolarity> Values = new List<MpoPolarity> {NONE, CUSTOM};
      
        public static readonly List<MpoPolarity> CustomValues = new List<MpoPolarity> { A, B, C, Base8 };

        #endregion

        /// <summary>
        /// The first match in Values wins, then CustomValues; the result is null when neither has
        /// the id. Matching is case-sensitive, so "none" does not find NONE.
        /// </summary>
        public static MpoPolarity ForId(string id)
        {
            return Values.Find(x => x.Id == id) ?? CustomValues.Find(y => y.Id == id);
        }

        public static string DisplayName(string mpoPolarity)
        {
            return ForId(mpoPolarity).ToString();
        }
    }
}
