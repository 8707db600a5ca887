/*
 * Defines named MPO connection mapping constants, each with an id, a translation key and an
 * MpoPolarity, and looks them up by id across two lists. Display text comes from an
 * ITranslationService found through the service locator when the constants are built. ToString
 * fetches it again on each call, so the current translation is shown. Base12 and Base8 live only
 * in CustomValues, while UNKNOWN, UNIVERSAL, A, B and C are in neither list, so ForId cannot
 * return them.
 */
using Gemini.Shared;
using System;
using System.Collections.Generic;

namespace Gemini.Models.Constants
{
    public class MpoConnectionMapping
    {
        #region private properties

        private ITranslationService _translator;

        #endregion

        #region public properties

        public string Id { get; private set; }

        public string Text { get; private set; }

        public TranslationKeys.Key Key { get; private set; }

        public MpoPolarity mpoPolarity { get; private set; }

        #endregion

        /// <summary>
        /// If resolving the service throws, _translator stays null and Text keeps the fallback for
        /// the life of this static value. If only GetText throws, the service is kept and ToString
        /// retries.
        /// </summary>
        private MpoConnectionMapping(string id, TranslationKeys.Key key, MpoPolarity foundationPolarity)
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

            mpoPolarity = foundationPolarity;
        }

        /// <summary>
        /// Each call overwrites Text, so a failed lookup replaces any earlier good text with the
        /// fallback.
        /// </summary>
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
        public static readonly MpoConnectionMapping NONE = new MpoConnectionMapping("None", TranslationKeys.Key.TRANSLATION_NONE, MpoPolarity.NONE);
        public static readonly MpoConnectionMapping UNKNOWN = new MpoConnectionMapping("Unknown", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_UNKNOWN, MpoPolarity.UNKNOWN);
        public static readonly MpoConnectionMapping UNIVERSAL = new MpoConnectionMapping("Universal", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_UNIVERSAL, MpoPolarity.UNIVERSAL);
        public static readonly MpoConnectionMapping CUSTOM = new MpoConnectionMapping("Custom", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_CUSTOM, MpoPolarity.CUSTOM);
        
        public static readonly MpoConnectionMapping A = new MpoConnectionMapping("A",TranslationKeys.Key.TRANSLATION_MPO_POLARITY_A, MpoPolarity.A);
        public static readonly MpoConnectionMapping B = new MpoConnectionMapping("B", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_B, MpoPolarity.B);
        public static readonly MpoConnectionMapping C = new MpoConnectionMapping("C", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_C, MpoPolarity.C);
        public static readonly MpoConnectionMapping Base8 = new MpoConnectionMapping("Base8", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_BASE8, MpoPolarity.Base8);
        public static readonly MpoConnectionMapping Base12 = new MpoConnectionMapping("Base12", TranslationKeys.Key.TRANSLATION_MPO_POLARITY_BASE12, MpoPolarity.A);

        // Constants
        public static readonly List<MpoConnectionMapping> Values = new List<MpoConnectionMapping> { NONE, CUSTOM };

        public static readonly List<MpoConnectionMapping> CustomValues = new List<MpoConnectionMapping> { Base12, Base8 };

        #endregion

        /// <summary>
        /// Values is searched first, then CustomValues; an id in neither gives null.
        /// </summary>
        public static MpoConnectionMapping ForId(string id)
        {
            return Values.Find(x => x.Id == id) ?? CustomValues.Find(y => y.Id == id);
        }

        /// <summary>
        /// Expects an id that ForId can find, since its result is used without a null check.
        /// </summary>
        public static string DisplayName(string mpoPolarity)
        {
            return ForId(mpoPolarity).ToString();
        }
    }
}
