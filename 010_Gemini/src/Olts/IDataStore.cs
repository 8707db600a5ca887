/*
 * Reads, writes or removes a tagged value within a named target; each call answers through a
 * success or an error delegate, not a return value.
 */
namespace Gemini.Olts 
{
    public interface IDataStore 
    {
        void getValue(string tag, string target, OnSuccessDataStore success, OnErrorDataStore error);
        void setValue(string tag, string value, string target, OnSuccessDataStore success, OnErrorDataStore error);
        void remove(string tag, string target, OnSuccessDataStore success, OnErrorDataStore error);
    }
}
