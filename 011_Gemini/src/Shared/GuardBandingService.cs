/*
 * Decides whether a measured value passes the guard band for its test method. Passes maps the
 * method to a reference key and checks that key against the built-in defaults. It then reads the
 * threshold from preferences, falling back to the default string when the stored one is empty. On
 * first construction, signalled by an empty marker preference, the six stored thresholds are wiped
 * once so the defaults take effect. ShouldResetResultToZero builds on Passes to flag negative
 * values that still pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Foundation.Utils;
using Gemini.Models.Constants;

namespace Gemini.Shared
{
    public class GuardBandingService : IGuardBandingService
    {
        private readonly IGenericPreferencesService _preferencesService;

        /// <summary>
        /// Preference keys, one per supported reference type; each one also keys _defaultValues.
        /// </summary>
        private const string ONE_JUMPER_NAME = "TIA_526_7_A_1";
        private const string TWO_JUMPER_NAME = "TIA_526_7_A_2";
        private const string SELF_REFERENCE_NAME = "Self_Reference";
        private const string THREE_JUMPER_NAME = "TIA_526_7_A_3";
        private const string MPO_NAME = "Three_Jumper";
        private const string ONE_JUMPER_MPO_NAME = "One_Jumper_MPO";

        /// <summary>
        /// Built-in thresholds, used when the stored preference for a key is empty.
        /// </summary>
        private const double ONE_JUMPER_VALUE = -0.1;
        private const double TWO_JUMPER_VALUE = -0.1;
        private const double SELF_REFERENCE_VALUE = -0.24;
        private const double THREE_JUMPER_VALUE = -0.15;
        private const double MPO_VALUE = -0.24;
        private const double ONE_JUMPER_MPO_VALUE = -0.24;

        /// <summary>
        /// Defaults are stored as invariant-culture strings so they go through the same parse as
        /// stored preferences.
        /// </summary>
        private readonly Dictionary<string, string> _defaultValues;

        /// <summary>
        /// Marker preference: empty means the stored thresholds have not yet been cleared, and
        /// after clearing it holds PREFERENCE_DEFAULT_SET.
        /// </summary>
        private const string SHOULD_CLEAR_DEFAULT = "SHOULD_CLEAR_DEFAULT";
        private const string PREFERENCE_DEFAULT_SET = "PREFERENCE_DEFAULT_SET";

        public GuardBandingService(IGenericPreferencesService preferencesService)
        {
            if (preferencesService == null)
            {
                throw new NullReferenceException(nameof(preferencesService));
            }

            _preferencesService = preferencesService;
            _defaultValues = new Dictionary<string, string>();

            // Only a construction that sees an empty marker wipes the stored thresholds, so later
            // constructions keep user-set values.
            if (string.IsNullOrEmpty(_preferencesService.GetValueForKey(SHOULD_CLEAR_DEFAULT, string.Empty)))
            {
                ClearPreferenceValues();
            }

            // Must run before any Passes call, because ValidateReferenceType rejects every key
            // missing from _defaultValues.
            SetDefaultValues();
        }

        public bool Passes(double value, TestMethod reference)
        {
            var key = TestMethodToKey(reference);
            // An unmapped TestMethod gives a null key, which throws NullReferenceException here
            // rather than ReferenceTypeNotSupportedException.
            ValidateReferenceType(key);

            var guardBand = GetReferenceGuardBand(key);

            // Rounds to two decimals before comparing: with the one-jumper default of -0.1, -0.104
            // rounds to -0.1 and passes, while -0.106 rounds to -0.11 and fails.
            return Math.Round(value, 2) >= guardBand;
        }

        public bool ShouldResetResultToZero(double value, TestMethod reference)
        {
            // True only for negative values that pass: with a band of -0.1, -0.05 gives true, 0.2
            // gives false because it is not negative, and -0.3 gives false because it fails.
            return Passes(value, reference) && value < 0;
        }

        /// <summary>
        /// ONE_JUMPER and ONE_JUMPER_MODIFIED share one key, and any other method returns null.
        /// </summary>
        private string TestMethodToKey(TestMethod method)
        {
            if (method == TestMethod.ONE_JUMPER || method == TestMethod.ONE_JUMPER_MODIFIED)
            {
                return ONE_JUMPER_NAME;
            }
            if (method == TestMethod.TWO_JUMPER)
            {
                return TWO_JUMPER_NAME;
            }
            if (method == TestMethod.THREE_JUMPER)
            {
                return THREE_JUMPER_NAME;
            }
            if (method == TestMethod.THREE_JUMPER_MPO)
            {
                return MPO_NAME;
            }
            if (method == TestMethod.ONE_JUMPER_MPO)
            {
                return ONE_JUMPER_MPO_NAME;
            }
            if (method == TestMethod.SELF_REFERENCE)
            {
                return SELF_REFERENCE_NAME;
            }
            return null;
        }

        private double GetReferenceGuardBand(string referenceType)
        {
            var guardBand = _preferencesService.GetValueForKey(referenceType, string.Empty);

            if (guardBand == string.Empty)
            {
                // Cannot miss when reached from Passes, because ValidateReferenceType has already
                // confirmed the key is present.
                guardBand = _defaultValues[referenceType];
            }

            double dblGuardBand = 0;
            // An unparseable stored string makes TryParse yield 0, so the guard band becomes 0.
            // The invariant culture matches how the defaults were written.
            double.TryParse(guardBand, NumberStyles.Any, CultureInfo.InvariantCulture, out dblGuardBand);

            return dblGuardBand;
        }

        private void ValidateReferenceType(string referenceType)
        {
            if (string.IsNullOrEmpty(referenceType))
            {
                throw new NullReferenceException("refernceType");
            }

            if (!_defaultValues.ContainsKey(referenceType))
            {
                throw new ReferenceTypeNotSupportedException($"Reference type '{referenceType}' is not supported by the GuardBandingService");
            }
        }

        private void SetDefaultValues()
        {
            _defaultValues.Add(ONE_JUMPER_NAME, ONE_JUMPER_VALUE.ToString(CultureInfo.InvariantCulture));
            _defaultValues.Add(TWO_JUMPER_NAME, TWO_JUMPER_VALUE.ToString(CultureInfo.InvariantCulture));
            _defaultValues.Add(THREE_JUMPER_NAME, THREE_JUMPER_VALUE.ToString(CultureInfo.InvariantCulture));
            _defaultValues.Add(MPO_NAME, MPO_VALUE.ToString(CultureInfo.InvariantCulture));
            _defaultValues.Add(ONE_JUMPER_MPO_NAME, ONE_JUMPER_MPO_VALUE.ToString(CultureInfo.InvariantCulture));
            _defaultValues.Add(SELF_REFERENCE_NAME, SELF_REFERENCE_VALUE.ToString(CultureInfo.InvariantCulture));
        }

        private void ClearPreferenceValues()
        {
            // Clears every threshold key, then sets the marker so this wipe happens only once.
            _preferencesService.SetValueForKey(ONE_JUMPER_NAME, string.Empty);
            _preferencesService.SetValueForKey(TWO_JUMPER_NAME, string.Empty);
            _preferencesService.SetValueForKey(THREE_JUMPER_NAME, string.Empty);
            _preferencesService.SetValueForKey(MPO_NAME, string.Empty);
            _preferencesService.SetValueForKey(ONE_JUMPER_MPO_NAME, string.Empty);
            _preferencesService.SetValueForKey(SELF_REFERENCE_NAME, string.Empty);
            _preferencesService.SetValueForKey(SHOULD_CLEAR_DEFAULT, PREFERENCE_DEFAULT_SET);
        }
    }
}
