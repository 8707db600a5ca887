/*
 * Fetches a device log through JSONProtocol request and reply exchanges, building the text from a
 * first GET reply and any number of NEXT replies. Get replaces the text accumulated in _log and
 * GetChunks appends to it, so Get must come first and chunks must be requested in order. Message
 * keys and commands are enum member names produced by ToString, so renaming a member changes what
 * is sent.
 */
using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    public class GeminiLogCatReader : IRogueDeviceLogFetchService
    {
        enum LogCatReaderMetaData
        {
            COMMAND_FIELD = 0,
            RESULT_FIELD,
            ERROR_CODE_FIELD
        };
        enum LogCatReaderCommands
        {
            GET = 0,
            NEXT
        };
        enum LogCatReaderResults
        {
            SUCCESS = 0,
            FAIL,
            EXCEPTION
        };
        enum LogCatReaderResponse
        {
            MISSING_COMMAND_FIELD = 0,
            UNKNOWN_COMMAND,
            INVALID_MESSAGE,
            CHUNKS
        };

        readonly JSONProtocol _protocol;
        /// <summary>
        /// Text accumulated across calls: each successful Get resets it and each successful
        /// GetChunks extends it.
        /// </summary>
        private string _log;

        public GeminiLogCatReader(FoundationPipe pipe) 
        {
            _protocol = new JSONProtocol(pipe);
            _log = "";
        }

        public void Get(OnGetLogCatCompletedListener listener)
        {
            var message = new Dictionary<string, string>();
            // Sends COMMAND_FIELD mapped to GET; the CHUNKS value in the reply becomes the whole
            // log so far.
            message.Add(LogCatReaderMetaData.COMMAND_FIELD.ToString(), LogCatReaderCommands.GET.ToString());
            _protocol.WriteMessage(message, delegate(Dictionary<string, string> result, Exception exception)
            {
                if (exception != null)
                {
                    listener.Invoke(null, exception);
                    return;
                }
                
                // A reply without CHUNKS is reported as an error and leaves _log unchanged.
                if (!result.ContainsKey(LogCatReaderResponse.CHUNKS.ToString()))
                {
                    listener.Invoke(null, new Exception("No chunks found"));
                    return;
                }
                _log = result[LogCatReaderResponse.CHUNKS.ToString()];
                listener.Invoke(_log, null);
            });
        }

        /// <summary>
        /// Requests chunk chunkNumber with the NEXT command, sending the number as decimal text
        /// under the CHUNKS key.
        /// </summary>
        public void GetChunks(int chunkNumber, OnGetLogCatCompletedListener listener, bool lastChunk)
        {
            var message = new Dictionary<string, string>();
            message.Add(LogCatReaderMetaData.COMMAND_FIELD.ToString(), LogCatReaderCommands.NEXT.ToString());
            message.Add(LogCatReaderResponse.CHUNKS.ToString(), chunkNumber .ToString());
            _protocol.WriteMessage(message, delegate(Dictionary<string, string> result, Exception exception)
            {
                if (exception != null)
                {
                    listener.Invoke(null, exception);
                    return;
                }

                if (!result.ContainsKey(LogCatReaderResponse.CHUNKS.ToString()))
                {
                    listener.Invoke(null, new Exception("No chunks found"));
                    return;
                }
                _log += result[LogCatReaderResponse.CHUNKS.ToString()];
                // Intermediate chunks succeed silently, and only when lastChunk is true does the
                // listener receive the full text. Failures, by contrast, are reported for every
                // chunk.
                if (lastChunk)
                    listener.Invoke(_log, null);
            });
        }
    }
}
