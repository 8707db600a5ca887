/*
 * Turns a bool into the translated yes or no text and reads text back into a bool, using a
 * translation service that is looked up once when the class is first used.
 */
using System;
using CommonServiceLocator;
using Gemini.Models.Constants;
using Gemini.Shared;

namespace Gemini.Converters
{
    public static class BoolToYesNoConverter
    {
        static ITranslationService _translate = ServiceLocator.Current.GetInstance<ITranslationService>();

        public static string Convert(bool value)
        {
            return value ? _translate.GetText(TranslationKeys.Key.TRANSLATION_YES) : _translate.GetText(TranslationKeys.Key.TRANSLATION_NO);
        }

        public static bool ConvertBack(string value)
        {
            // True only when the lowercased text equals "yes" ordinally: "YES" gives true and "no"
            // gives false, while a null value throws.
            return string.CompareOrdinal(value.ToLower(), "yes") == 0 ? true : false;
        }
    }
}
