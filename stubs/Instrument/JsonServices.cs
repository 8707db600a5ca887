// The instrument stand-in's JSON interfaces (flat string maps over a pipe, as 005's JSONProtocol sends
// them): IModule (manifest files and licence), IInstaller (versions, package transfer, install), IMPOSwitch (channel)
// and IRogueDeviceLogFetchService (the instrument's log).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LANLADOR.Foundation.Common;

namespace Instrument
{
    public static class JsonService
    {
        public const string RESULTS = "Results";
        public const string SUCCESS = "Success";
        public const string FAIL = "Fail";
        public const string ERROR_CODE = "ErrorCode";
        public const int MISSING_COMMAND = 1;
        public const int UNKNOWN_COMMAND = 3;

        /// <summary>Answers every JSON request on the pipe with the handler's reply, sent back to the requester.</summary>
        public static void Serve(FoundationPipe pipe, Func<Dictionary<string, string>, Dictionary<string, string>> handler, string commandField = "command")
        {
            pipe.SetOnDataReceived((address, port, data) =>
            {
                Dictionary<string, string> request = JSONFormatter.FromBytes(data);
                Dictionary<string, string> reply = request.ContainsKey(commandField) ? handler(request) : Fail(MISSING_COMMAND);
                byte[] bytes = JSONFormatter.ToBytes(reply);
                pipe.WriteData(bytes, 0, bytes.Length, address, port);
            });
        }

        public static Dictionary<string, string> Fail(int code)
        {
            return new Dictionary<string, string> { { RESULTS, FAIL }, { ERROR_CODE, code.ToString(CultureInfo.InvariantCulture) } };
        }

        public static Dictionary<string, string> Success()
        {
            return new Dictionary<string, string> { { RESULTS, SUCCESS } };
        }
    }

    /// <summary>
    /// IModule: one manifest file describing the module, and its licence. The module holds no licence
    /// beyond the basic level.
    /// </summary>
    public class ModuleService
    {
        public const string BASIC_LICENSE = "Basic";

        private readonly InstrumentSettings _settings;

        public ModuleService(InstrumentSettings settings)
        {
            _settings = settings;
        }

        public Dictionary<string, string> Handle(Dictionary<string, string> request)
        {
            switch (request["command"])
            {
                case "getFile":
                    Dictionary<string, string> reply = JsonService.Success();
                    reply.Add("count", "1");
                    foreach (KeyValuePair<string, string> entry in Manifest())
                        reply.Add(entry.Key + "-1", entry.Value);
                    return reply;
                case "getLicense":
                    Dictionary<string, string> license = JsonService.Success();
                    license.Add("License", BASIC_LICENSE);
                    return license;
                default:
                    return JsonService.Fail(JsonService.UNKNOWN_COMMAND);
            }
        }

        private Dictionary<string, string> Manifest()
        {
            DateTime calibrated = DateTime.ParseExact(_settings.CalibrationDate, "yyyyMMdd", CultureInfo.InvariantCulture);
            return new Dictionary<string, string>
            {
                { "SerialNumber", _settings.SerialNumber },
                { "Model", _settings.Model },
                // The module's system and optical boards, as the app splits them ("SYS: x|ML: y").
                { "HardwareVersion", string.Format("SYS: {0}|ML: {0}", _settings.HardwareVersion) },
                { "Version", _settings.FirmwareVersion },
                { "CalibrationDate", string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", calibrated.Year, calibrated.Month, calibrated.Day) }
            };
        }
    }

    /// <summary>
    /// IInstaller: reports the installed packages and the carrier's serial number; a package is sent in base64 chunks and, on
    /// startInstall, every fully received package replaces the installed version of its name.
    /// </summary>
    public class InstallerService
    {
        private const int MISSING_PACKAGE_NAME = 4;
        private const int START_NEVER_CALLED = 7;
        private const int MISSING_DATA = 8;

        private readonly InstrumentSettings _settings;
        private readonly object _lock = new object();
        private readonly Dictionary<string, PendingPackage> _pending = new Dictionary<string, PendingPackage>();

        public InstallerService(InstrumentSettings settings)
        {
            _settings = settings;
        }

        public Dictionary<string, string> Handle(Dictionary<string, string> request)
        {
            lock (_lock)
            {
                switch (request["command"])
                {
                    case "getVersion":
                        // The carrier lists its serial number as a package of that name, after the installed ones.
                        Dictionary<string, string> versions = JsonService.Success();
                        versions.Add("count", (_settings.Packages.Count + 1).ToString(CultureInfo.InvariantCulture));
                        for (int i = 0; i < _settings.Packages.Count; i++)
                        {
                            PackageSettings p = _settings.Packages[i];
                            versions.Add("item" + i, p.Model + "-" + p.Package + "-" + p.Version);
                        }
                        versions.Add("item" + _settings.Packages.Count, "Rogue-SerialNumber-" + _settings.CarrierSerialNumber);
                        return versions;
                    case "startPackageTransfer":
                        if (!request.ContainsKey("packageName"))
                            return JsonService.Fail(MISSING_PACKAGE_NAME);
                        _pending[request["packageName"]] = new PendingPackage { Version = request.ContainsKey("version") ? request["version"] : "" };
                        return NextByte(request["packageName"], 0);
                    case "continuePackageTransfer":
                        PendingPackage pending;
                        if (!request.ContainsKey("packageName"))
                            return JsonService.Fail(MISSING_PACKAGE_NAME);
                        if (!_pending.TryGetValue(request["packageName"], out pending))
                            return JsonService.Fail(START_NEVER_CALLED);
                        if (!request.ContainsKey("data"))
                            return JsonService.Fail(MISSING_DATA);
                        byte[] chunk = Convert.FromBase64String(request["data"]);
                        pending.Data.Write(chunk, 0, chunk.Length);
                        return NextByte(request["packageName"], pending.Data.Length);
                    case "startInstall":
                        foreach (KeyValuePair<string, PendingPackage> entry in _pending)
                        {
                            PackageSettings installed = _settings.Packages.FirstOrDefault(p => p.Package == entry.Key);
                            if (installed == null)
                                _settings.Packages.Add(installed = new PackageSettings { Model = _settings.Packages.Select(p => p.Model).FirstOrDefault() ?? "Gemini", Package = entry.Key });
                            installed.Version = entry.Value.Version;
                        }
                        _pending.Clear();
                        return JsonService.Success();
                    default:
                        return JsonService.Fail(JsonService.UNKNOWN_COMMAND);
                }
            }
        }

        private static Dictionary<string, string> NextByte(string packageName, long next)
        {
            Dictionary<string, string> reply = JsonService.Success();
            reply.Add("packageName", packageName);
            reply.Add("nextByte", next.ToString(CultureInfo.InvariantCulture));
            return reply;
        }

        private class PendingPackage
        {
            public string Version;
            public readonly MemoryStream Data = new MemoryStream();
        }
    }

    /// <summary>IMPOSwitch: the MPO switch in front of the module's port, set to one channel at a time.</summary>
    public class MpoSwitchService
    {
        private readonly int _channels;
        private readonly Action _channelSet;
        private int _channel = 1;

        /// <summary>channelSet runs after each channel set (the module's link follows the switch).</summary>
        public MpoSwitchService(int channels, Action channelSet)
        {
            _channels = channels;
            _channelSet = channelSet;
        }

        public Dictionary<string, string> Handle(Dictionary<string, string> request)
        {
            int channel;
            lock (this)
            {
                if (request["command"] == "setchannel" && request.ContainsKey("value") && int.TryParse(request["value"], out channel) && channel >= 1 && channel <= _channels)
                {
                    _channel = channel;
                    _channelSet();
                }
                else if (request["command"] != "getchannel")
                    return new Dictionary<string, string> { { "result", "fail" }, { "reason", "no such command or channel" } };
                return new Dictionary<string, string> { { "result", "success" }, { "value", _channel.ToString(CultureInfo.InvariantCulture) } };
            }
        }
    }

    /// <summary>IRogueDeviceLogFetchService: GET answers the latest part of the instrument's log that fits one packet.</summary>
    public class LogFetchService
    {
        public const string COMMAND_FIELD = "COMMAND_FIELD";
        // The phone's data link drops packets over 10,000 bytes; the routing header comes on top of the message.
        public const int MAX_MESSAGE_SIZE = 9000;

        private readonly Func<string> _log;

        public LogFetchService(Func<string> log)
        {
            _log = log;
        }

        public Dictionary<string, string> Handle(Dictionary<string, string> request)
        {
            if (request[COMMAND_FIELD] != "GET")
                return new Dictionary<string, string> { { "RESULT_FIELD", "FAIL" }, { "ERROR_CODE_FIELD", "UNKNOWN_COMMAND" } };
            var reply = new Dictionary<string, string> { { "RESULT_FIELD", "SUCCESS" }, { "CHUNKS", _log() } };
            // Each pass drops from the log's start at least as many characters as the message has bytes over.
            for (int over; (over = JSONFormatter.ToBytes(reply).Length - MAX_MESSAGE_SIZE) > 0;)
                reply["CHUNKS"] = reply["CHUNKS"].Substring(Math.Min(over, reply["CHUNKS"].Length));
            return reply;
        }
    }
}
