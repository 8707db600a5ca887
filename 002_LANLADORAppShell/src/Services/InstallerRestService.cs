/*
 * Talks to the software server: it lists the packages available for download and downloads a
 * package's file into the local software repository, resuming a partial file when possible. Both
 * public methods run on a background task. DownloadPackage reports progress and failures through
 * the installer notifier instead of throwing. After a successful DownloadPackage,
 * package.CreateDataStream opens the stored file from the repository, and that stream is what the
 * push and install steps later read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.DAL.MitetoClient;
using LANLADOR.AppShell.DAL.Exceptions;
using LANLADOR.AppShell.Services.Interfaces;
using Models = LANLADOR.AppShell.Services;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using Android.OS;
using Java.Net;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;

namespace LANLADOR.AppShell.Services
{
    public class InstallerRestService : IInstallerRestService
    {
        private readonly IRestClient _client;
        private readonly IInstallerProgressNotifier _notifier;
        private readonly ISoftwareRepo _repo;
        private readonly IConverterService _converter;
        private readonly Interfaces.ILogger _logger;
        private readonly IConnectivity _connectivity;
        private readonly string TAG = "[InstallerRestService]";

        public InstallerRestService(IRestClient client, IInstallerProgressNotifier notifier,
                                    ISoftwareRepo repo, IConverterService converter, Interfaces.ILogger logger,
                                    Android.IActiveContextService activeContext,IConnectivity connectivity)
        {
            _client = client;
            _notifier = notifier;
            _repo = repo;
            _converter = converter;
            _logger = logger;
            _connectivity = connectivity;
        }

        public Task<List<Package>> GetPackages(CancellationToken token)
        {
            return Task.Run(() =>
            {
                // The path starts with a slash, so Uri resolution replaces any path on the base
                // URL and keeps only its scheme, host and port.
                var baseUrl = new Uri(LANLADOR.AppShell.AppCore.ApplicationConstants.MitetoBaseUrl);
                var url = new Uri(baseUrl, string.Format("{0}/", "/api/common/v1/software")).ToString();
                var authToken = ApplicationConstants.AuthenticationToken;

                // Wait blocks this worker until the list arrives and rethrows a failed request as
                // an AggregateException, which faults the returned task.
                var result = _client.GetAsync<List<JsonPackage>>(url, authToken, token, 100000);
                result.Wait();

                var list = new List<Package>();
                InstallerMetadata meta;

                foreach (var p in result.Result)
                {
                    meta = null;

                    try
                    {
                        if (!string.IsNullOrEmpty(p.metaData))
                        {
                            // The metadata string is turned into UTF-16 bytes for the converter. A
                            // package whose metadata cannot be read as JSON is logged and left out
                            // of the list, while any other error fails the whole call.
                            var bytes = System.Text.Encoding.Unicode.GetBytes(p.metaData);
                            meta = _converter.FromBytes<InstallerMetadata>(bytes);
                        }
                    }
                    catch(JsonReaderException e)
                    {
                        _logger.Error(string.Format("Error parsing package metadata : {0}",e.Message));
                        continue;
                    }

                    // pkg is split at its first dot, so abc.com.example.app gives Model abc and
                    // Name com.example.app. Replace removes every occurrence of the prefix, not
                    // only the leading one. A pkg without a dot gives the same text for both.
                    var model = p.pkg.Split('.')[0];
                    var pkgName = p.pkg.Replace(string.Format("{0}.",model), "");

                    list.Add(new Package
                    { Model = model, Name = pkgName, Version = p.version, URL = p.url, DisplayName = p.softwareName, Description = p.softwareDescription,
                        IconURL = p.iconURL, MetaData = meta});
                }

                return list;
            },token);
        }

        /// <summary>
        /// Returns true when package.CreateDataStream is ready to read a complete file from the
        /// repository, and false otherwise; most false paths also send an ERROR notification.
        /// </summary>
        public Task<bool> DownloadPackage(bool background,Package package,CancellationToken token)
        {
            return Task.Run(() =>
            {
                if(!_connectivity.IsConnected)
                {
                    var msg = "Failed to download : no connection found. Please check your connection and try again.";
                    _logger.Error(msg);
                    //notify failure
                    _notifier.Notify(background, package, Models.InstallerStatusType.ERROR, 0, new Exception(msg));
                    return false;
                }

                //if a file exists in repo, get the size and check if we need to overwrite
                if (_repo.Contains(package))
                {
                    // For a file already stored, a larger local file is deleted and fetched again,
                    // and a smaller one is kept so Download can continue it with a byte range.
                    var cloudSize = GetSize(background,package,token);
                    var localSize = _repo.GetSize(package);

                    _logger.Debug(string.Format("Package = {0}, ", package.DisplayName) +
                        string.Format("Cloud Size = {0}, ", cloudSize) + 
                        string.Format("Local Size = {0}", localSize));

                    if (cloudSize == -1)
                    {
                        return false;
                    }

                    //were already downloaded , no need to re-downlod
                    if (localSize == cloudSize)
                    {
                        // Equal sizes mean the stored file is complete, so it is reused without
                        // downloading. Its stream is opened lazily, so each caller gets a fresh
                        // one and disposes it itself.
                        _logger.Debug(string.Format("Package :{0} ",package.DisplayName)+
                            "found in local repo. Skipping download");

                        //set stream input
                        package.CreateDataStream = () => { return _repo.GetInputStream(package); };
                        return true;

                    }
                    //we have an invalid sized file , probably an incomplete download , delete file
                    else if(localSize > cloudSize)
                    {
                        _logger.Error(string.Format("Invalid Package for {0} ", package.DisplayName) +
                            "found in local repo. Re-downloading...");
                        _repo.Delete(package);
                    }
                }                

                if (!Download(background,package,token))
                {
                    return false;
                }

                //set stream
                package.CreateDataStream = () =>
                   {
                       return _repo.GetInputStream(package);
                   };

                return true;
            },token);

        }

        /// <summary>
        /// Reads the remote file length from the headers of a request to the package URL, trying up
        /// to five times with a 250 ms pause between attempts. Once the attempts are used up, or as
        /// soon as the status is not 200, an ERROR notification is sent and -1 is returned.
        /// </summary>
        private long GetSize(bool background,Package p,CancellationToken token)
        {
            for (int i = 1; i <= 5; i++)
            {
                try
                {

                    var url = new URL(p.URL);
                    var connection = (HttpURLConnection)url.OpenConnection();
                    connection.Connect();
                    // expect HTTP 200 OK, so we don't mistakenly save error report
                    // instead of the file
                    if (connection.ResponseCode != HttpStatus.Ok)
                    {
                        //if we did not get a 200 OK , give up
                        break;
                    }

                    var length = connection.ContentLength;
                    connection.Disconnect();
                    return length;
                }
                catch (Exception e)
                {
                    _logger.Error(e.Message);
                }

                //if we failed on 5th attempt , break
                if (i == 5)
                {
                    break;
                }
                else
                {
                    _logger.Debug(string.Format("Failed to get size of package : {0} . Retry attempt {1}", p.URL,i));

                    var task = Task.Run(async () =>
                       {
                           await Task.Delay(250);
                       });
                    task.Wait();
                }
            }

            _logger.Error(string.Format("Failed to get size of " +
                "package : {0}", p.URL));
            var msg = "Failed to download. Please check your connection and try again.";
            _notifier.Notify(background,p, Models.InstallerStatusType.ERROR, 0,new System.Exception(msg));
            return -1; 
        }

        /// <summary>
        /// Downloads package.URL into the repository's output stream, continuing after any bytes
        /// already stored. It publishes the file only when the stored length matches the expected
        /// total. Each failure sends an ERROR notification and returns false instead of throwing.
        /// </summary>
        private bool Download(bool background,Package package, CancellationToken token)
        {
            try
            {
                //get the output stream for the repo
                using (var outputStream = _repo.GetOutputStream(package))
                {
                    //request the url
                    HttpWebRequest request = WebRequest.Create(package.URL) as HttpWebRequest;

                    // add the offset to the request to continue partial downloads
                    request.AddRange(outputStream.Length);

                    //get the response
                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        //if we dont get a valid response status , return
                        if (response.StatusCode != HttpStatusCode.OK && response.StatusCode !=
                            HttpStatusCode.PartialContent)
                        {
                            // Statuses other than 200 or 206 are reported here. For 4xx and 5xx
                            // statuses, GetResponse throws a WebException instead, and the catch
                            // reports that as a lost connection.
                            var msg = string.Format("Could not download: {0} code : {1}", package.URL, response.StatusCode);
                            _notifier.Notify(background, package, Models.InstallerStatusType.ERROR, 0, new Foundation.Common.InvalidFoundationStateException(msg));
                            return false;
                        }

                        //the server sent the whole file, so skip the bytes we already have
                        long skip = response.StatusCode == HttpStatusCode.OK ? outputStream.Length : 0;

                        //create a input stream from response
                        int count = 0;
                        short percent = 0;
                        short lastPercent = -1;
                        byte[] buffer = new byte[8192];
                        // The range request asks for the bytes after those already stored, and a
                        // 200 answer means the server ignored it and sent everything. inputLength
                        // is the expected final size. With 3000 bytes stored and a 206 answer of
                        // 7000 bytes, skip is 0 and inputLength is 10000. With a 200 answer of all
                        // 10000 bytes, skip is 3000 and inputLength is again 10000.
                        long  inputLength = outputStream.Length + response.ContentLength - skip;

                        //if theres an existing file then update the download percent
                        if (outputStream.Length > 0)
                        {
                            // Reports the resumed starting point, for example 30 when 3000 of
                            // 10000 bytes are already stored.
                            lastPercent = (short)decimal.Multiply(decimal.Divide(outputStream.Length, inputLength), 100);
                            _notifier.Notify(background, package, Models.InstallerStatusType.DOWNLOADING, lastPercent);
                        }

                        using (var inputStream = response.GetResponseStream())
                        {
                            // Because ReadAsync is blocked on with the token, a cancelled read
                            // surfaces as an AggregateException, which the catch unwraps.
                            while ((count = inputStream.ReadAsync(buffer, 0, buffer.Length, token).Result) > 0)
                            {
                                if(token.IsCancellationRequested)
                                {
                                    _logger.Information(string.Format("{0} Download cancelled. URL = {1}",TAG,package.URL));
                                    token.ThrowIfCancellationRequested();
                                }

                                // Drops the first skip bytes of a full-body answer: with skip at
                                // 3000 and an 8192-byte read, 5192 bytes are written and skip
                                // becomes 0.
                                int start = (int)Math.Min(skip, count);
                                skip -= start;
                                outputStream.Write(buffer, start, count - start);
                                // The percent is computed in decimal and truncated to short. Only
                                // changes below 100 are sent, and 100 goes out after Publish.
                                percent = (short)decimal.Multiply(decimal.Divide(outputStream.Length, inputLength), 100);
                                if (lastPercent != percent && percent < 100)
                                {
                                    _notifier.Notify(background, package, Models.InstallerStatusType.DOWNLOADING, percent);
                                    lastPercent = percent;
                                }
                            }
                        }

                        // A stored length that differs from inputLength, or a missing connection,
                        // fails the download without publishing the file.
                        if(!_connectivity.IsConnected || outputStream.Length != inputLength)
                        {
                            _logger.Error(string.Format("Connection lost, failed to download package : {0}",package.Name));
                            _notifier.Notify(background, package, Models.InstallerStatusType.ERROR, 0, new System.Exception("Failed to download : connection lost. Please reconnect and try again."));
                            return false;
                        }

                        _repo.Publish(package);
                        _notifier.Notify(background,package, Models.InstallerStatusType.DOWNLOADING, 100);
                        _logger.Debug(string.Format("Successfully downloaded {0}", package.Name));

                        return true;
                    }
                }
            }
            catch(Exception e)
            {
                //if its an aggregate just take the first
                if(e is AggregateException)
                {
                    // Only the first inner exception is used for the message.
                    e = ((AggregateException)e).InnerExceptions[0];
                }

                string msg = e.Message;
                // Network and I/O failures share one connection-lost message; anything else,
                // cancellation included, keeps its own message.
                if (e is WebException || e is NetworkConnectivityFailedException || e is IOException)
                {
                    msg = "Failed to download : connection lost. Please reconnect and try again.";
                }

                _logger.Error(string.Format("{0} : {1}", e.GetType(), msg));
                //failed to download
                _notifier.Notify(background, package, Models.InstallerStatusType.ERROR, 0, new Exception(msg));
                return false;
            }
        }
    }
}
