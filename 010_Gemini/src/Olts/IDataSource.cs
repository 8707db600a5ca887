/*
 * Key-value access whose reads and writes answer through a data-changed listener or an error
 * listener rather than through return values.
 */
namespace Gemini.Olts
{
    public interface IDataSource
    {
        void GetData(string key, OnDataChangedListener callback, OnErrorListener error);
        void SetData(string key, string value, OnDataChangedListener callback, OnErrorListener error);
    }
}
