using CommonServiceLocator;
using System;
using System.Collections.Generic;

namespace Gemini.Models.Constants
{
    public class TestType
    {
        public readonly string Id;

        //when localized strings change use the translator to set language
        public string Text;

        //use when newer language needs to be set based on current localization changes
        public readonly TranslationKeys.Key Key;

        //when localized strings change use the translator to set language
        private Gemini.Shared.ITranslationService _translator;

        #region Snapshot 

        /// <summary>
        /// Snapshot test types. ForId finds only these three.
        /// </summary>
        public static readonly TestType OLTS = new TestType("OLTS", TranslationKeys.Key.TRANSLATION_TESTTYPE_OLTS);
        public static readonly TestType CERTIFICATION = new TestType("Certification", TranslationKeys.Key.TRANSLATION_TESTTYPE_CERT);
        public static readonly TestType EFI = new TestType("EFI", TranslationKeys.Key.TRANSLATION_TESTTYPE_INSPECT);

        #endregion

        public static readonly List<TestType> Values = new List<TestType> {
            OLTS,
            CERTIFICATION,
            EFI
        };

        /// <summary>
        /// Same fallback as TestMethod. If the locator is unavailable, _translator stays null and
        /// Text keeps the placeholder, which is spelled "No String" here but "No string" in
        /// ToString.
        /// </summary>
        private TestType(string id, TranslationKeys.Key key)
        {
            Id = id;
            Key = key;

            try
            {
                _translator = ServiceLocator.Current.GetInstance<Gemini.Shared.ITranslationService>();

                Text = _translator.GetText(key);
            }
            catch (Exception)
            {
                Text = "No String"; //used as the service locator is not available on main activity
            }
        }

        public override string ToString()
        {
            if (_translator != null)
            {
                try
                {
                    Text = _translator.GetText(Key);
                }
                catch(Exception)
                {
                    Text = "No string";
                }
            }

            return Text;
        }

        public static TestType ForId(string id)
        {
            // Null, empty and whitespace ids return null without a search.
            return String.IsNullOrWhiteSpace(id) ? null : Values.Find(x => x.Id == id);
        }
    }
}
