/*
 * Pairs a tool name with its license text; the constructor sets both, and both stay settable
 * afterwards.
 */
using System;

namespace Gemini.Shared
{
    public class OpenSourceLicense
    {
        public String ToolName { get; set; }
        public String License { get; set; }

        public OpenSourceLicense(String name, String value)
        {
            ToolName = name;
            License = value;
        }
    }
}
