/*
 * Talks to a module over a JSONProtocol pipe to read its manifest files and license level and to
 * write a manifest. Each call sends a dictionary with a command entry. In the reply callback, it
 * first passes on any transport exception, then checks the Results field through CheckForError
 * before reading data. Outcomes reach the caller through the listener, with a null or false value
 * paired with an exception on failure.
 */
using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    public class ModuleInformation : IModule
    {
        private JSONProtocol _protocol;

        public ModuleInformation(FoundationPipe pipe)
        {
            _protocol = new JSONProtocol(pipe);
        }

        public void GetManifestFiles(OnGetManifestFileCompletedListener listener)
        {
            var message = new Dictionary<string, string>();
            message.Add("command", "getFile");
            _protocol.WriteMessage(message, delegate(Dictionary<string, string> result, Exception exception)
            {
                if (exception != null)
                {
                    listener.Invoke(null, exception);
                    return;
                }

                Exception err = CheckForError(result);
                if (err != null)
                {
                    listener.Invoke(null, err);
                    return;
                }

                if (!result.ContainsKey("count"))
                {
                    listener.Invoke(null, new MissingRequiredFieldException("count"));
                    return;
                }

                // A count that is not an integer is reported the same way as a missing one.
                var countString = result["count"];
                int count = 0;
                try
                {
                    count = Int32.Parse(countString);
                }
                catch (Exception)
                {
                    listener.Invoke(null, new MissingRequiredFieldException("count"));
                    return;
                }

                // Creates one empty dictionary per file, so a file with no matching keys still
                // yields a manifest.
                var freshInfo = new List<Dictionary<string, string>>();
                for (var index = 0; index < count; index++)
                {
                    freshInfo.Add(new Dictionary<string, string>());
                }

                // Keys have the form property-number, numbered from 1: with count 2, Version-2
                // lands in freshInfo[1] under Version. Keys without a hyphen, such as Results or
                // count, make keys[1] throw, as does a non-numeric number; the catch logs these
                // and carries on.
                foreach (KeyValuePair<string,string> kvp in result )
                {
                    try
                    {
                        var keys = kvp.Key.Split('-');
                        var property = keys[0];
                        var fileIndex = Int32.Parse(keys[1]) - 1;

                        // Numbers outside 1 to count are skipped.
                        if (property == null || fileIndex < 0 || fileIndex >= count)
                            continue;

                        freshInfo[fileIndex].Add(property, kvp.Value);
                    }
                    catch (Exception e)
                    {
                        Logger.GetLogger().Log(e.Message);
                    }
                }

                // Manifests are built in file-number order; a count of zero or less yields an
                // empty list.
                var manifestInfo = new List<FoundationManifest>();
                for(var index = 0; index < count; index++)
                {
                    manifestInfo.Add(new FoundationManifest(freshInfo[index]));
                }

                listener.Invoke(manifestInfo, null);
            });
        }

        public void GetLicenseLevel(OnGetLicenseLevelCompletedListener listener)
        {
            var message = new Dictionary<string, string>();
            message.Add("command", "getLicense");
            _protocol.WriteMessage(message, delegate(Dictionary<string, string> result, Exception exception)
            {
                if (exception != null)
                {
                    listener.Invoke(null, exception);
                    return;
                }

                Exception err = CheckForError(result);
                if (err != null)
                {
                    listener.Invoke(null, err);
                    return;
                }

                string license;
                // TryGetValue leaves license null when the field is absent, so the listener then
                // gets a null license with no exception.
                result.TryGetValue("License", out license);
                listener.Invoke(license, null);
            });
        }

        public void SetManifestFile(FoundationManifest manifest, OnSetManifestFileCompletedListener listener)
        {
            var message = new Dictionary<string, string>();
            message.Add("command", "setFile");

            // Raw manifest entries become message fields. An entry keyed command collides with the
            // entry added above and makes Add throw before anything is sent.
            foreach (KeyValuePair<string, string> item in manifest.RawManifest)
            {
                message.Add(item.Key, item.Value);
            }

            _protocol.WriteMessage(message, delegate(Dictionary<string, string> result, Exception exception)
            {
                if (exception != null)
                {
                    listener.Invoke(false, exception);
                    return;
                }

                Exception err = CheckForError(result);
                if (err != null)
                {
                    listener.Invoke(false, err);
                    return;
                }

                listener.Invoke(true, null);
            });
        }

        /// <summary>
        /// Returns null on success and an exception otherwise. Missing Results is an error. Results
        /// exactly equal to Fail with ErrorCode 1 gives the missing-command-field error, and
        /// ErrorCode 7 gives UnknownErrorException. Any other Results value passes.
        /// </summary>
        private Exception CheckForError(Dictionary<string, string> message)
        {
            if (!message.ContainsKey("Results"))
            {
                return new MissingRequiredFieldException("Results");
            }
            
            if (message["Results"] == "Fail")
            {
                if (!message.ContainsKey("ErrorCode"))
                {
                    return new MissingRequiredFieldException("ErrorCode");
                }

                var code = 0;
                if (!int.TryParse(message["ErrorCode"], out code))
                {
                    return new MissingRequiredFieldException("ErrorCode");
                }

                if(code == 1)
                {
                    return new MissingRequiredFieldException("Server reports that previous message was missing command field");
                }
                else
                {
                    return new UnknownErrorException(String.Format("ManifestFile reports a failure. Unknow error code: {0}", code));
                }
            }

            return null;
        }
    }
}
