/*
 * Exports test results for one project or for all projects as a zip, then hands the zip to the
 * share service. ShareProjectResults runs on a worker thread and uses _lock and _sharing so only
 * one export runs at a time. It shows a progress dialog and clears a TempExport folder under the
 * app's files directory. On the first ATD export it shows instructions and blocks until they are
 * dismissed. It then writes files through the ATD service, zips them into an Export folder and
 * deletes the unzipped copy. Progress callbacks update the dialog text. Only the ATD format
 * produces files, and any other format returns false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Gemini.Shared;
using Java.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Threading;
using AlertDialog = Android.App.AlertDialog;
using LANLADOR.Foundation.Common;

namespace Gemini.Services
{
    public class ShareResultsService : IShareResultsService
    {
        /// <summary>
        /// Passing "*" as pid selects the all-projects export in ExportAtdResults, which is how
        /// ShareAllResults works.
        /// </summary>
        const string ALL_PROJECTS_KEY = "*";
        /// <summary>
        /// This preference becomes true once the first-export help has been shown and closed.
        /// </summary>
        const string ATD_FIRST_EXPORT_PREF = "atd.first.export";

        private const string TARGET_DIR = "RogueTurboTestResults";

        private readonly ITurboAtdService _atdService;
        private readonly IShareService _shareService;
        private readonly IPreferencesService _preferencesService;
        private readonly IProgressDialogService _progressService;
        private readonly ICSharpCode.SharpZipLib.Zip.FastZip _zipper;
        /// <summary>
        /// This comes from configService.IsFoundation and picks which instructions text the help
        /// dialog shows.
        /// </summary>
        private readonly bool _onIb1;
        private readonly object _lock;

        /// <summary>
        /// _sharing is tested and set under _lock, so two calls cannot both begin an export.
        /// </summary>
        private volatile bool _sharing;

        public ShareResultsService(ITurboAtdService atdService, 
            IShareService shareService, 
            IPreferencesService preferencesService, 
            IProgressDialogService progressService,
            IConfigurationService configService)
        {
            _atdService = atdService;
            _shareService = shareService;
            _preferencesService = preferencesService;
            _progressService = progressService;
            _onIb1 = configService.IsFoundation;
            _zipper = new ICSharpCode.SharpZipLib.Zip.FastZip();
            _lock = new object();
        }

        public Task<bool> ShareProjectResults(Activity activity, string pid, ResultsFormat format = ResultsFormat.ATD)
        {
            // Running on a worker thread lets the help semaphore and the export block without
            // stalling the UI thread. The dialog work itself goes through RunOnUiThread.
            return Task.Run(() =>
            {
                lock (_lock)
                {
                    // A call made during a running export returns false at once and leaves the
                    // other call's dialog and files alone.
                    if (_sharing)
                    {
                        return false;
                    }

                    _sharing = true;
                }

                // The try starts only after this call owns the flag, so the finally never resets a
                // flag that another call set.
                try
                {
                    _progressService.ShowLoading(
                        GetString(activity, Resource.String.start_export_string),
                        GetString(activity, Resource.String.loading_project_data_string));

                    // TempExport is reused on every export, so files left from the previous run
                    // are deleted first.
                    var root = new File(activity.FilesDir.Path, "TempExport");

                    if (root.Exists())
                    {
                        DeleteRecursive(root);
                    }

                    string preFKey = null;
                    if (format == ResultsFormat.ATD)
                    {
                        preFKey = ATD_FIRST_EXPORT_PREF;
                    }

                    // Only ATD has a preference key. For any other format preFKey stays null and
                    // no help is shown.
                    if (preFKey != null && !_preferencesService.GetBool(preFKey, false))
                    {
                        // This blocks until the user taps OK or the dialog closes, and only then
                        // is the preference saved.
                        ShowHelp(activity, format, true);
                        _preferencesService.PutBool(preFKey, true);
                    }

                    List<File> files = null;
                    if (format == ResultsFormat.ATD)
                    {
                        files = ExportAtdResults(pid, root, activity);
                    }

                    // files is null when the format is not ATD or when the ATD service returned no
                    // folder.
                    if (files != null)
                    {
                        _shareService.ShareFiles(files, TARGET_DIR);
                        return true;
                    }

                    return false;
                }
                finally
                {
                    // The flag is reset and the dialog dismissed even when the export threw or
                    // returned false.
                    lock (_lock)
                    {
                        _sharing = false;
                    }

                    _progressService.Dismiss();
                }
            });
        }

        public Task<bool> ShareAllResults(Activity activity, ResultsFormat format = ResultsFormat.ATD)
        {
            return ShareProjectResults(activity, ALL_PROJECTS_KEY, format);
        }

        public void ShowHelp(Activity activity, ResultsFormat format = ResultsFormat.ATD)
        {
            ShowHelp(activity, format, false);
        }

        private void ShowHelp(Activity activity, ResultsFormat format, bool waitForConfirmation)
        {
            // The maximum count is 1. When waiting, the count starts at 0, so WaitOne blocks until
            // OK or dismissal releases it. Otherwise it starts at 1, and WaitOne takes it without
            // blocking.
            var holdSemaphore = new Semaphore(waitForConfirmation ? 0 : 1, 1);
            // Both the OK handler and the dismiss handler test this flag, so only the first of
            // them calls Release.
            var released = false;

            activity.RunOnUiThread(() =>
            {
                var dlg = new AlertDialog.Builder(activity);
                dlg.SetTitle(GetString(activity, Resource.String.instructions));
                dlg.SetIcon(Resource.Drawable.galaxy_export);
                // A blocking dialog cannot be cancelled with back or an outside tap, so the user
                // has to close it.
                dlg.SetCancelable(!waitForConfirmation);
                if (waitForConfirmation)
                {
                    dlg.SetPositiveButton(GetString(activity, Resource.String.ok), (sender, e) =>
                     {
                         if (!released)
                         {
                             released = true;
                             holdSemaphore.Release();
                         }
                     });
                }
                View view = null;
                if (format == ResultsFormat.ATD)
                {
                    view = LayoutInflater.From(activity).Inflate(Resource.Layout.help_layout, null);
                    var instructionsTextResId = _onIb1 ? Resource.String.export_instructions_ib1 : Resource.String.export_instructions;
                    view.FindViewById<TextView>(Resource.Id.help_text).SetText(instructionsTextResId);
                }
                // For a format other than ATD, no view is set, and the dialog shows only the title
                // and icon.
                if (view != null)
                {
                    dlg.SetView(view);
                }

                var dlgInst = dlg.Create();

                // We don't want to wait forever on help to show, so I'm seting this event
                dlgInst.DismissEvent += (object sender, System.EventArgs e) =>
                {
                    // Pressing OK also dismisses the dialog, so the released flag keeps Release
                    // to a single call on the max-count-1 semaphore.
                    if (!released)
                    {
                        released = true;
                        holdSemaphore.Release();
                    }
                };
                dlgInst.Show();
            });

            // wait for the user to click ok
            holdSemaphore.WaitOne();
        }

        private List<File> ExportAtdResults(string pid, File root, Activity activity)
        {
            var exportDir = System.IO.Path.Combine(root.Path, "Results");

            string savedDir;
            // This compares against the "*" key. Any other pid is treated as a single project id.
            if (pid == ALL_PROJECTS_KEY)
            {
                // Both calls report progress through ProgressUpdated and return the saved folder,
                // or null.
                savedDir = _atdService.SaveAllProjectsToFiles(exportDir, new ReportGenerationProgress(p =>
                {
                    ProgressUpdated(activity, p);
                }));
            }
            else
            {
                savedDir = _atdService.SaveProjectToFiles(pid, exportDir, new ReportGenerationProgress(p =>
                {
                    ProgressUpdated(activity, p);
                }));
            }

            // When nothing was saved, no zip is made, and ShareProjectResults returns false.
            if (savedDir == null)
            {
                return null;
            }

            var outDir = new File(root.Path, "Export");
            if (!outDir.Exists())
            {
                outDir.Mkdir();
            }

            // Create zip file
            var zipFile = System.IO.Path.Combine(outDir.Path, GetString(activity, Resource.String.atd_zip_output_file_name, GetCurrentDateTimeStringArg()));
            // With recurse set to true, subfolders of Results are included, and the null filters
            // mean no file or folder is filtered out.
            _zipper.CreateZip(zipFile, exportDir, true, (string)null, null);

            // Only the zip under Export remains after this, so exactly one file is shared.
            DeleteRecursive(new File(exportDir));

            var filesToShare = new List<File>();
            filesToShare.Add(new File(zipFile));

            return filesToShare;
        }

        /// <summary>
        /// Children are deleted before their folder because java.io.File.delete does not remove a
        /// folder that still has contents.
        /// </summary>
        private void DeleteRecursive(File dirOrFile)
        {
            if (dirOrFile.IsDirectory)
            {
                var files = dirOrFile.ListFiles();
                // ListFiles can return null, for example on an I/O error, so that case is skipped.
                if (files != null)
                {
                    foreach (var file in files)
                    {
                        DeleteRecursive(file);
                    }
                }
            }

            dirOrFile.Delete();
        }

        private void ProgressUpdated(Activity activity, ReportGenerationProgress progress)
        {
            string msg;
            // While the database loads, the generic start text is shown. Later, with 3 of 10 fiber
            // groups done, the arguments {3, 10} are formatted into exporting_results.
            if (progress.LoadingDatabase)
            {
                msg = GetString(activity, Resource.String.start_export_string);
            }
            else
            {
                msg = GetString(activity, Resource.String.exporting_results, new object[] { progress.FiberGroupsCompleted, progress.TotalFiberGroups });
            }

            _progressService.UpdateMessage(msg);
        }

        private object[] GetCurrentDateTimeStringArg()
        {
            // The single argument is formatted into the zip file name resource.
            return new object[]
            {
                DateTime.Now.ToString("yy-dd-M--HH-mm")
            };
        }

        private string GetString(Activity activity, int id, object[] args = null)
        {
            var str = activity.Resources.GetString(id);
            // string.Format is applied only when args are given, so a resource fetched without
            // args is returned with any braces left as they are.
            if (args == null)
            {
                return str;
            }
            else
            {
                return string.Format(str, args);
            }
        }
    }
}
