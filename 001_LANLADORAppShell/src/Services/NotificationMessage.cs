/*
 * Builds a project notification's title and message text from a project name and an action word,
 * choosing the text once in the constructor; the id, name and action cannot be changed afterwards,
 * while Title and Message stay settable.
 */
using System;

namespace LANLADOR.AppShell.Services
{
    public class NotificationMessage
    {
        private string _projectId;
        private string _projectName;
        private string _action;

        public string ProjectUId 
        {
            get { return _projectId; } 
        }

        public string ProjectName
        {
            get { return _projectName; }
        }

        public string Action
        {
            get { return _action; }
        }

        public string Title { get; set; }
        public string Message { get; set; }

        public NotificationMessage(string projectId, string projectName, string action, string applicationName)
        {
            _projectId = projectId;
            _projectName = projectName;
            _action = action;

            // The action is matched case-insensitively, so "ADDED" or "Added" both yield the title
            // "Project Added" and a message such as "Project Alpha was added".
            switch (_action.ToLowerInvariant())
            {
                case "added":
                    Title = "Project Added";
                    Message = string.Format("Project {0} was added", _projectName);
                    break;

                case "removed":
                    Title = "Project Removed";
                    Message = string.Format("Project {0} was removed", _projectName);
                    break;

                case "updated":
                    Title = "Project updated";
                    Message = string.Format("Project {0} was updated", _projectName);
                    break;

                // Any other action word leaves Title and Message null.
                default:
                    break;
            }
        }
    }
}
