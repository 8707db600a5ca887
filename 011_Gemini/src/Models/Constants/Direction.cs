/*
 * Defines the fixed set of test directions as shared singleton instances, each pairing a stored
 * string Id with a translation key and the TestDirections value used by the test layer. The
 * instances are built during static initialization, and each constructor resolves
 * ITranslationService through the service locator to fill Text, so the text depends on the locator
 * being configured before the type is first used. ToString re-reads the translation on every call.
 * ForId maps a stored Id back to the same instance, and since Direction does not override
 * equality, callers compare directions by reference.
 */
using System;
using System.Collections.Generic;
using Gemini.Olts;
using Gemini.Shared;
using CommonServiceLocator;

namespace Gemini.Models.Constants
{
    /// <summary>
    /// 0 = Unidirectional(N->M), 1 = RemoteToMain(M->N), 2 = Bidirectional
    /// </summary>
    public class Direction
    {
        public static readonly Direction MAIN2REMOTE = new Direction("Unidirectional", TranslationKeys.Key.TRANSLATION_DIRECTION_M2R, TestDirections.MainToRemote);
        public static readonly Direction REMOTE2MAIN = new Direction("RemoteToMain", TranslationKeys.Key.TRANSLATION_DIRECTION_R2M, TestDirections.RemoteToMain);
        public static readonly Direction BIDIRECTIONAL = new Direction("Bidirectional", TranslationKeys.Key.TRANSLATION_DIRECTION_BI, TestDirections.Bidirectional);

        /// <summary>
        /// REMOTE2MAIN is left out of Values, the directions a test setup offers; ForId still
        /// finds it, so a stored "RemoteToMain" reads back.
        /// </summary>
        public static readonly List<Direction> Values = new List<Direction>
        {
            MAIN2REMOTE,
            BIDIRECTIONAL
        };

        public readonly TranslationKeys.Key Key;
        /// <summary>
        /// Stays null when the locator lookup throws, and ToString then keeps returning the Text
        /// set at construction.
        /// </summary>
        private readonly ITranslationService _translator;

        public string Id { get; private set; }
        public string Text { get; private set; }
        public TestDirections TestDirection { get; set; }

        private Direction(string id, TranslationKeys.Key key, TestDirections testDirections)
        {
            this.Id = id;
            this.Key = key;
            this.TestDirection = testDirections;

            try
            {
                _translator = ServiceLocator.Current.GetInstance<ITranslationService>();
                this.Text = _translator.GetText(key);
            }
            catch (Exception)
            {
                // A failure from the locator or from GetText leaves the direction usable with
                // placeholder text instead of failing the static initializer.
                this.Text = "No String";
            }
        }

        public override String ToString()
        {
            if (_translator != null)
            {
                try
                {
                    this.Text = _translator.GetText(Key);
                }
                catch (Exception)
                {
                    Text = "No string";
                }
            }
            return this.Text;
        }

        public static Direction ForId(string id)
        {
            // Example: "Bidirectional" is found in Values, and "RemoteToMain" misses Values but is
            // caught by the fallback. Any other Id, including null, returns null.
            return Values.Find(x => (x.Id == id)) ?? (id == REMOTE2MAIN.Id ? REMOTE2MAIN : null);
        }
    }
}
