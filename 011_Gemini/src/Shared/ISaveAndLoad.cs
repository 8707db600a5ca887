/*
 * Saves and loads text by file name, each in blocking and Task-returning forms.
 */
using System;
using System.Threading.Tasks;

namespace Gemini.Shared
{
    public interface ISaveAndLoad
    {
        Task SaveTextAsync(String filename, String text);

        Task<string> LoadTextAsync(String filename);

        void SaveText(String filename, String text);

        String LoadText(String filename);
    }
}
