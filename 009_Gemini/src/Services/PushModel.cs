/*
 * Holds the three string fields read from an FCM message's data.
 */
using Gemini.Shared;

namespace Gemini.Services
{
    class PushModel
    {
        public string ProjectUid { get; set; }
        public string ProjectName { get; set; }
        public string ProjectAction { get; set; }
    }
}
