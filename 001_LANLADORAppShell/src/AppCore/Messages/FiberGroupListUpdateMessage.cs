/*
 * MvvmLight message about a project's fiber group list, naming the project by id and name.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.AppCore.Messages
{
    public class FiberGroupListUpdateMessage : MessageBase
    {
        public string ProjectId {get; set;}
        public string ProjectName {get;set;}
    }

}
