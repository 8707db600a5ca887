/*
 * Defines the three EFI end choices (main, remote and both) as singleton instances, each with a
 * stored Id and translated display text. As in Direction, each constructor fetches
 * ITranslationService from the service locator and falls back to placeholder text on failure.
 * ToString refreshes the text from the translator whenever one was obtained. ForId returns the
 * matching instance, or null for an unknown Id.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Gemini.Shared;

namespace Gemini.Models.Constants
{
    public class EfiEnd
    {
        public static readonly EfiEnd MAIN = new EfiEnd("Main", TranslationKeys.Key.TRANSLATION_EFI_END1);
        public static readonly EfiEnd REMOTE = new EfiEnd("Remote", TranslationKeys.Key.TRANSLATION_EFI_END2);
        public static readonly EfiEnd BOTH = new EfiEnd("Both", TranslationKeys.Key.TRANSLATION_EFI_BOTHENDS);

        public static readonly List<EfiEnd> Values = new List<EfiEnd>
        {
            MAIN,
            REMOTE,
            BOTH
        };

        public readonly string Id;
        /// <summary>
        /// This field is public and writable, and ToString overwrites it on each call when a
        /// translator is available.
        /// </summary>
        public string Text;
        public readonly TranslationKeys.Key Key;

        private ITranslationService _translator;

        private EfiEnd(string id, TranslationKeys.Key key)
        {
            Id = id;
            Key = key;

            // Try to get the translator
            try
            {
                _translator = ServiceLocator.Current.GetInstance<ITranslationService>();
                Text = _translator.GetText(key);
            }
            catch (Exception)
            {
                Text = "No String";
            }
        }

        public override String ToString()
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

        public static EfiEnd ForId(string id)
        {
            // EfiEnd does not override equality, so callers such as TestSetup.IsEfiComplete depend
            // on this returning the shared singleton instances.
            return Values.Find(x => (x.Id == id));
        }
    }
}
