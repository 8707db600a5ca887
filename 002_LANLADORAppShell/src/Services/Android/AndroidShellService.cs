/*
 * Runs a command line as a separate process through the Java runtime and collects its output as a
 * list of lines, off the calling thread. Standard output lines come first, then error output
 * lines. If starting or reading fails, the exception message is added instead, so callers inspect
 * the text rather than catch errors.
 */
using LANLADOR.AppShell.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Java.IO;

namespace LANLADOR.AppShell.Services.Android
{
    public class AndroidShellService : IShellService
    {
        public Task<List<string>> ExecuteCommand(string command)
        {            
            return Task.Run<List<string>>(() => {
                var results = new List<string>();
                BufferedReader reader = null;
                BufferedReader reader2 = null;
                try
                {                    
                    var process = Java.Lang.Runtime.GetRuntime().Exec(command);
                    reader = new BufferedReader(new InputStreamReader(process.InputStream));
                    reader2 = new BufferedReader(new InputStreamReader(process.ErrorStream));

                    var errReader = reader2;
                    // Error output is drained on its own task while standard output is read here,
                    // so neither pipe can fill up and stall the process.
                    var errTask = Task.Run(() => ReadLines(errReader));
                    var lines = ReadLines(reader);
                    var errLines = errTask.GetAwaiter().GetResult();

                    // WaitFor runs only after both streams have reached end of output; the exit
                    // code is not checked.
                    process.WaitFor();

                    foreach(var l in lines)
                    {
                        results.Add(l);
                    }

                    foreach (var e in errLines)
                    {
                        results.Add(e);
                    }
                }
                catch (Exception e)
                {
                    results.Add(e.Message);
                }
                finally
                {
                    reader?.Close();
                    reader2?.Close();
                }

                return results;
            });            
        }

        private List<string> ReadLines(BufferedReader reader)
        {
            var list = new List<string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                list.Add(line);
            }

            return list;
        }
    }
}
