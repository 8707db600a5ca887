/*
 * MvvmLight message about the project list, naming the affected project by id and name.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.AppCore.Messages
{
    public class ProjectListUpdateMessage : MessageBase
    {
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
    }
}
