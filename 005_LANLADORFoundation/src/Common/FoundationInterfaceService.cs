/*
 * Keeps one live object per registered type, built by factories when the manager reports an
 * interface appearing and dropped when it goes away. A single registration maps an id to a type
 * and a factory that gets a client pipe to the announcing address and port. A complex registration
 * maps a type to a list of ids and is built only once every listed id has a live object; it loses
 * its instance when any part goes away. _idToTypeMap is the registry every check reads, and the
 * optional notification hears each add and remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// Describes one complex registration. ActiveObjects is filled with the live parts, in
	/// Interfaces order, just before the factory is called.
	/// </summary>
	public class ComplexRegistrationNode
	{
		public ComplexRegistrationNode(string id, List<string> interfaceIds, CreateComplexInterfaceDelegate create)
		{
			Id = id;
			Interfaces = interfaceIds;
			CreationDelegate = create;
		}

		public string Id { get; private set; }

		public List<string> Interfaces { get; private set; }

		public List<object> ActiveObjects { get; set; }

		public CreateComplexInterfaceDelegate CreationDelegate { get; private set; }
	}

	public class FoundationInterfaceService : IFoundationInterfaceService
	{
		private IFoundationManager _manager;

		private Dictionary<string, CreateSingleIntefaceDelegate> _idToCreateMap; 
		private Dictionary<string, ComplexRegistrationNode> _idToComplex;
		/// <summary>
		/// Maps every known id, single or complex, to its type; IsRegistered reads only this map.
		/// </summary>
		private readonly Dictionary<string, Type> _idToTypeMap;

		/// <summary>
		/// Live instances keyed by type, so each type holds at most one instance at a time.
		/// </summary>
		private readonly Dictionary<Type, object> _active;

		private IInterfaceServiceNotification _notification; 

		public FoundationInterfaceService(IFoundationManager manager)
		{
			_manager = manager;
			_idToCreateMap = new Dictionary<string, CreateSingleIntefaceDelegate>();
			_idToComplex = new Dictionary<string, ComplexRegistrationNode>();

			_active = new Dictionary<Type, object>();

			_idToTypeMap = new Dictionary<string, Type>();
		}

		public void SetInterfaceServiceNotification(IInterfaceServiceNotification notification)
		{
			_notification = notification;
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key, and the create map is filled first, so
		/// registering the same single id twice throws before either map changes.
		/// </summary>
		public void Register<T>(string interfaceId, CreateSingleIntefaceDelegate create)
		{
			_idToCreateMap.Add(interfaceId, create);
			_idToTypeMap.Add(interfaceId, typeof(T));

			_manager.AddOnInterfaceNotification(interfaceId, OnInterfaceNotification);
		}

		public void RegisterComplex<T>(List<string> interfaceIds, CreateComplexInterfaceDelegate create)
		{
			// All sub interfaces have to be registered before the complex type.
			if (!interfaceIds.All(IsRegistered))
			{
				throw new ArgumentException("All interface must be registered individually prior to complex call");
			}

			// Complex ids share one key space with single ids, so a single id equal to this type
			// name counts as already registered.
			string id = typeof (T).ToString();
			
			if (IsRegistered(id))
			{
				throw new ArgumentException("Complex type already registered");
			}

			_idToTypeMap.Add(id, typeof(T));
			_idToComplex.Add(id, new ComplexRegistrationNode(id, interfaceIds, create));
			
			// Builds the new complex at once if all of its parts are already live.
			CreateComplexTypes();
		}

		public void UnRegisterComplex<T>()
		{
			string id = typeof(T).ToString();

			if (!IsRegistered(id))
			{
				return;
			}

			RemoveActive(id);
			_idToTypeMap.Remove(id);
			_idToComplex.Remove(id);

			RemoveComplexTypes(id);
		}

		public void UnRegister<T>(string interfaceId)
		{
			if (!IsRegistered(interfaceId))
			{
				return;
			}

			// Sanity check, if we have the interfaceId in the table already, but it is a different type, log that error.
			if (_idToTypeMap.ContainsKey(interfaceId) && _idToTypeMap[interfaceId] != typeof(T))
			{
				Logger.GetLogger().Log("FoundationInterfaceService: We may have a type missmatch");
			}

			// RemoveActive needs the id's type mapping, so it must run before the id leaves
			// _idToTypeMap.
			RemoveActive(interfaceId);
			_idToTypeMap.Remove(interfaceId);

			if (_idToCreateMap.ContainsKey(interfaceId))
			{
				_idToCreateMap.Remove(interfaceId);
			}

			_manager.RemoveOnInterfaceNotification(interfaceId, OnInterfaceNotification);

			// Complex types built on this id lose their live instances, and so do complexes built
			// on those.
			RemoveComplexTypes(interfaceId);
		}

		public bool IsAvailable<T>()
		{
			return _active.ContainsKey(typeof(T));
		}

		public T GetInstance<T>()
		{
			if (!_active.ContainsKey(typeof (T)))
			{
				return default(T);
			}

			return (T) _active[typeof (T)];
		}

		public string GetInterfaceIdForComplexType<T>()
		{
			return !_idToComplex.ContainsKey(typeof (T).ToString()) ? null : typeof (T).ToString();
		}

		private void OnInterfaceNotification(string id, string address, int port, bool created)
		{
			if (created)
			{
				OnInterfaceCreated(id, address, port);
			}
			else
			{
				OnInterfaceDestroyed(id);
			}
		}

		private void OnInterfaceCreated(string id, string address, int port)
		{
			if (!_idToCreateMap.ContainsKey(id))
			{
				return;
			}

			var pipe = _manager.CreateClientPipe(address, port);
			var obj = _idToCreateMap[id](id, pipe);

			if (!IsRegistered(id))
			{
				return;
			}

			// AddActive uses Dictionary.Add, which throws on an existing key, so an old instance
			// is removed first. InterfaceRemoved then fires before NewInterfaceAvailable.
			if (_active.ContainsKey(_idToTypeMap[id]))
			{
				RemoveActive(id);
			}

			AddActive(id, obj);

			// A new part may complete one or more complex registrations.
			CreateComplexTypes();
		}

		private void OnInterfaceDestroyed(string id)
		{
			// Order is import in this function, we need to first see if we had the interface registered
			// prior to it being destroyed, if not, we do nothing.
			if (!IsRegistered(id))
			{
				return;
			}

			RemoveActive(id);

			RemoveComplexTypes(id);
		}

		/// <summary>
		/// Example: complex C is built over ids A and B, and complex D over C. Losing A removes C's
		/// instance, then the recursive call with C's id removes D's. Registrations stay in
		/// _idToComplex; only live instances go.
		/// </summary>
		private void RemoveComplexTypes(string id)
		{
			List<string> ids = new List<string>();
			List<ComplexRegistrationNode> removed = new List<ComplexRegistrationNode>();

			foreach (ComplexRegistrationNode complex in _idToComplex.Values.ToList())
			{
				if (complex.Interfaces.Contains(id))
				{
					removed.Add(complex);
				}
			}

			if (removed != null)
			{
				foreach (ComplexRegistrationNode remove in removed)
				{
					if (_idToTypeMap.ContainsKey(remove.Id))
					{
						RemoveActive(remove.Id);
						ids.Add(remove.Id);
					}
				}
			}

			foreach (string i in ids)
			{
				RemoveComplexTypes(i);
			}
		}

		/// <summary>
		/// Example: C needs A and B. With only A live, subs holds 1 of 2 and C waits; once B is
		/// live the counts match and C is built. A pass that builds anything starts another, so
		/// complexes built on complexes appear in later passes. A pass that builds nothing ends the
		/// recursion.
		/// </summary>
		private void CreateComplexTypes()
		{
			bool created = false;
			foreach (ComplexRegistrationNode complex in _idToComplex.Values.ToList())
			{
				if (!_active.ContainsKey(_idToTypeMap[complex.Id]))
				{
					List<object> subs = new List<object>();

					foreach (string i in complex.Interfaces)
					{
						if (!_active.ContainsKey(_idToTypeMap[i])) continue;

						subs.Add(_active[_idToTypeMap[i]]);
					}

					if (subs.Count == complex.Interfaces.Count)
					{
						complex.ActiveObjects = subs;
						var obj = complex.CreationDelegate(complex);
						AddActive(complex.Id, obj);
						created = true;
					}
				}
			}

			if (created)
			{
				CreateComplexTypes();
			}
		}

		private bool IsRegistered(string interfaceId)
		{
			return _idToTypeMap.ContainsKey(interfaceId);
		}

		/// <summary>
		/// Ids missing from the type map are ignored, and the notification fires only after the
		/// instance is stored.
		/// </summary>
		private void AddActive(string id, object instance)
		{
			if (_idToTypeMap.ContainsKey(id))
			{
				_active.Add(_idToTypeMap[id], instance);

				if (_notification != null)
				{
					_notification.NewInterfaceAvailable(id);
				}
			}
		}

		private void RemoveActive(string id)
		{
			if (!_idToTypeMap.ContainsKey(id))
			{
				return;
			}

			if (_active.ContainsKey(_idToTypeMap[id]))
			{
				_active.Remove(_idToTypeMap[id]);

				if (_notification != null)
				{
					_notification.InterfaceRemoved(id);
				}
			}
		}
	}
}
