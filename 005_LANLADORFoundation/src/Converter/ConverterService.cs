/*
 * Converts objects to and from bytes using per-type converters registered under the type's name. A
 * registered converter always wins. Without one, DefaultService handles the call if it is set;
 * otherwise ConverterNotRegisteredException is thrown.
 */
using System;
using System.Collections.Generic;

namespace LANLADOR.Foundation.Converter
{
	/// <summary>
	/// Converter Service class.
	/// </summary>
	public class ConverterService: IConverterService
	{
		///<summary>Dictionary of IConverters </summary>
		public Dictionary<string, object> _converters;

		/// <summary>
		/// Initializes a new instance of the <see cref="LANLADOR.Foundation.Converter.ConverterService"/> class.
		/// </summary>
		public ConverterService()
		{
			_converters = new Dictionary<string, object>();
		}

		/// <summary>
		/// Any IConverterService, such as the JSON or BSON services, can serve as the fallback for
		/// unregistered types. Null disables the fallback.
		/// </summary>
		public IConverterService DefaultService {
			get;
			set;
		}

		#region IConverterService implementation

		/// <summary>
		/// Registers a type.
		/// </summary>
		/// <param name="converter">Converter</param>
		/// <typeparam name="T">Type of object to convert.</typeparam>
		public void RegisterType<T>(IConverter<T> converter)
		{
			// The type-name key keeps closed generics apart, so List<int> and List<string> get
			// different keys. A second registration for the same type throws rather than replacing
			// the first.
			string key = typeof(T).ToString();

			if (_converters.ContainsKey(key))
			{
				throw new ConverterAlreadyRegisteredException();
			}

			_converters.Add(key, converter);
		}

		/// <summary>
		/// Unregisters a type.
		/// </summary>
		/// <typeparam name="T">Type <typeparamref name="T"/></typeparam>
		public void UnregisterType<T>()
		{
			string key = typeof(T).ToString();

			// Unregistering a type that was never registered throws instead of being ignored.
			if (!_converters.ContainsKey(key))
			{
				throw new ConverterNotRegisteredException();
			}

			_converters.Remove(key);
		}

		/// <summary>
		/// Gets the converter of a registered type <typeparamref name="T"/>
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns>IConverter <typeparamref name="T"/> </returns>
		public IConverter<T> GetConverter<T>()
		{
			if (!_converters.ContainsKey(typeof(T).ToString()))
			{
				throw new ConverterNotRegisteredException();
			}
			return (IConverter<T>)_converters[typeof(T).ToString()];
		}

		/// <summary>
		/// Converts object <typeparamref name="T"/> to bytes.
		/// </summary>
		/// <param name="obj">Object</param>
		/// <typeparam name="T">Type <typeparamref name="T"/></typeparam>
		public byte[] ToBytes<T>(T obj)
		{
			// The registry is checked first, so registering a converter for a type overrides the
			// fallback for that type only.
			if (DefaultService != null && !this.ContainsConverter<T>())
			{
				return this.DefaultService.ToBytes<T>(obj);
			}

			return this.GetConverter<T>().ToBytes(obj);
		}

		/// <summary>
		/// Converts a object from bytes.
		/// </summary>
		/// <param name="data">Data</param>
		/// <typeparam name="T">Type <typeparamref name="T"/></typeparam>
		public T FromBytes<T>(byte[] data)
		{
			if (DefaultService != null && !this.ContainsConverter<T>())
			{
				return this.DefaultService.FromBytes<T>(data);
			}

			return GetConverter<T>().FromBytes(data);
		}
		#endregion

		private bool ContainsConverter<T>()
		{
			return this._converters.ContainsKey(typeof(T).ToString());
		}
	}
}
