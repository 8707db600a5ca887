/*
 * Holds an organization's id and name and converts it to and from a JSON string map. Writing emits
 * both keys, while reading needs the id key and treats the name as optional.
 */
using System.Collections.Generic;
using LANLADOR.Foundation.Common;

namespace Gemini.Shared
{
	public class Organization
	{
		/// <summary>
		/// Both methods share these keys, so renaming one breaks round trips.
		/// </summary>
		const string ID_KEY = "OrganizationId";
		const string NAME_KEY = "OrganizationName";

		public string Id { get; set; }
		public string Name { get; set; }

		public Organization ()
		{
		}

		public Organization(string id, string name)
		{
			this.Id = id;
			this.Name = name;
		}

		public override string ToString ()
		{
			return string.Format( "{0}", this.Name );
		}


		public string ToTransportableFormat()
		{
			return JSONFormatter.ToString (new Dictionary<string,string>() 
				{ 
					{ ID_KEY, Id }, 
					{NAME_KEY, Name}, 
				});
		}


		public static Organization FromTransportableFormat(string format)
		{
			var dict = JSONFormatter.FromString (format);
			if (dict == null)
			{
				return null;
			}

			// A missing id gives null rather than a partial object.
			if (!dict.ContainsKey (ID_KEY))
			{
				return null;
			}

			var organization = new Organization ();
			organization.Id = dict [ID_KEY];

			// Without this key, Name stays null.
			if (dict.ContainsKey(NAME_KEY))
			{
				organization.Name = dict [NAME_KEY];
			}

			return organization;
		}

	}
}
