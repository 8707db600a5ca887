/*
 * Asks a module over a pipe protocol for its manifest and turns the flat key-value reply into one
 * ModuleInformation per reported module. ModuleMessage is the request and reply shape, and
 * ModuleProtocolConverter maps it to and from a JSON string dictionary. ModuleClient sends the
 * getFile command with a fixed timeout and parses the reply's count field. Every ModuleInformation
 * built from one reply shares the same RawData dictionary and differs only in its module index.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;

namespace LANLADOR.AppShell.Kernel.Services.RogueConnectivity.ModuleClient
{
    public class ModuleMessage
    {
        // Request messages
        public const string GET_MANFIEST_FILE_COMMAND = "getFile";

        public string Command { get; set; }
        public string Results { get; set; }
        public string Reason { get; set; }
        public string ErrorCode { get; set; }
        public string Count { get; set; }

        public Dictionary<string, string> RawData { get; set; }
    }

    public class ModuleProtocolConverter : IConverter<ModuleMessage>
    {
        /// <summary>
        /// Lifts the known keys into typed properties while keeping the whole parsed dictionary in
        /// RawData, so per-module indexed keys stay reachable. The casing differs by key: command
        /// and count are lower case, while Reason, Results and ErrorCode are capitalised.
        /// </summary>
        public ModuleMessage FromBytes(byte[] data)
        {
            var dict = JSONFormatter.FromBytes(data);

            var message = new ModuleMessage();
            if (dict.ContainsKey("command")) {
                message.Command = dict["command"];
            }
            if (dict.ContainsKey("count")) {
                message.Count = dict["count"];
            }
            if (dict.ContainsKey("Reason")) {
                message.Reason = dict["Reason"];
            }
            if (dict.ContainsKey("Results")) {
                message.Results = dict["Results"];
            }
            if (dict.ContainsKey("ErrorCode")) {
                message.ErrorCode = dict["ErrorCode"];
            }
            message.RawData = dict;
            return message;
        }

        /// <summary>
        /// Null properties are left out, and RawData entries are merged in after the named fields.
        /// </summary>
        public byte[] ToBytes(ModuleMessage obj)
        {
            var dict = new Dictionary<string, string>();

            if (obj.Command != null) {
                dict.Add("command", obj.Command);
            }

            if (obj.Count != null) {
                dict.Add("count", obj.Count);
            }

            if (obj.Reason != null) {
                dict.Add("Reason", obj.Reason);
            }

            if (obj.Results != null) {
                dict.Add("Results", obj.Results);
            }

            if (obj.ErrorCode != null) {
                dict.Add("ErrorCode", obj.ErrorCode);
            }

            if (obj.RawData != null) {
                foreach(var entry in obj.RawData) {
                    dict.Add(entry.Key, entry.Value);
                }
            }

            return JSONFormatter.ToBytes(dict);
        }
    }

    public class ModuleClient : IModule
    {
        /// <summary>
        /// Timeout value passed to every SendRequest call made by this client.
        /// </summary>
        const int DEFAULT_TIMEOUT = 5000;

        readonly IPipeProtocolClient<ModuleMessage, ModuleMessage> _client;

        public ModuleClient(IPipeProtocolClient<ModuleMessage, ModuleMessage> client) 
        { 
            _client = client;
        }

        /// <summary>
        /// Runs on the thread pool and blocks there on the request. It returns null if the request
        /// throws or is cancelled (the error message is logged), if Results is "Fail", or if count
        /// is not an integer. Otherwise modules are numbered from 1, so count "2" yields ids 1 and
        /// 2.
        /// </summary>
        public Task<List<ModuleInformation>> GetModuleInformation(CancellationToken token)
        {
            return Task.Run(() => 
                {
                    var downloadTask = _client.SendRequest(new ModuleMessage(){ Command = ModuleMessage.GET_MANFIEST_FILE_COMMAND }, token, DEFAULT_TIMEOUT);
                    try
                    {
                        // Wait rethrows a faulted or cancelled request as an AggregateException,
                        // which the catch below handles.
                        downloadTask.Wait();
                    }
                    catch(Exception e)
                    {
                        Logger.GetLogger().Log(e.Message);
                        return null;
                    }

                    // if fail
                    if (downloadTask.Result.Results == "Fail") {
                        return null;
                    }

                    int moduleCount = 0;
                    try
                    {
                        var countString = downloadTask.Result.RawData["count"];
                        moduleCount = int.Parse(countString);
                    }
                    catch(FormatException e)
                    {
                        return null;
                    }

                    var infoList = new List<ModuleInformation>();
                    // A count of zero or less gives an empty list rather than null.
                    for(int i = 0; i < moduleCount; i++)
                    {
                        infoList.Add( new ModuleInformation(downloadTask.Result.RawData, i + 1) );
                    }

                    return infoList;
                });
        }
    }
}
