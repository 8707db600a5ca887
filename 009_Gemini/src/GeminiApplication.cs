/*
 * Holds a process-wide singleton that, when first built, seeds the limit repository from the
 * bundled limits.json asset if the repository holds no limits. Any failure during seeding is
 * logged and swallowed, so Instance is still created, just without default limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using LANLADOR.Foundation.Common;
using Gemini.DependencyInjection;
using Gemini.Models;
using Gemini.Repository;
using Gemini.Sync;
using Newtonsoft.Json;
using Console = System.Console;

namespace Gemini
{
    public class GeminiApplication
    {
        public const string PREFERENCES_NAME = "gemini_state";
        public const string PREFERENCE_PROJECT_ID = "current.projectId";
        public const string PREFERENCE_FIBERGROUP_ID = "current.fiberGroupId";
        private const string _mitetoUrlPreference = "mitetoUrl";

        /// <summary>
        /// Built on first access to the class, so the seeding in the constructor runs then, once
        /// per process.
        /// </summary>
        public static readonly GeminiApplication Instance = new GeminiApplication();
        public static string BLUETOOTH_FOLDER = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;

        public SimpleDI SimpleDi { get { return SimpleDI.Instance; } }

        private GeminiApplication()
        {
            try
            {
                BootstrapLimits(Android.App.Application.Context, SimpleDi);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log("Initialization Error in GemininApplication private constructor={0}", ex);
            }
        }

        private void BootstrapLimits(Context context, SimpleDI simpleDi)
        {
            LimitRepository limitRepository = simpleDi.Get<LimitRepository>();
            // Seeding only an empty repository stops repeated startups from adding duplicate
            // limits.
            if (!limitRepository.AnyExist())
            {
                var json = new StreamReader(context.Assets.Open("limits.json")).ReadToEnd();
                // Each JSON entry becomes one saved item through CreateLimit; a file with three
                // entries saves three in a single call.
                var jsonLimits = JsonConvert.DeserializeObject<List<JsonLimit>>(json);
                var limits =
                    jsonLimits.Select(jsonLimit => jsonLimit.CreateLimit())
                        .ToList();
                limitRepository.Save(limits, true);
            }
        }

    }
}
