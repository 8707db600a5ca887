/*
 * Announces a file received over OBEX by its path, held in a public field.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared.Messages
{
    public class OBEXFileRecievedMessage : MessageBase
    {
        public string Filepath;

        public OBEXFileRecievedMessage(string filepath)
        {
            Filepath = filepath;
        }
    }
}
