/*
 * An identifier paired with a readable name, both fixed at construction. The identifier is the key
 * used by permission sets and the ACL.
 */
namespace Gemini.Shared.Security
{
    public class Permission
    {
        public Permission(string identifier, string name)
        {
            Identifier = identifier;
            Name = name;
        }
        public string Name
        {
            get;
            private set;
        }

        public string Identifier
        {
            get; private set;
        }
    }
}
