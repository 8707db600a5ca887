/*
 * Declares the factory delegates and the contract of the interface service. Single factories build
 * an object from an id and a client pipe; complex factories build one from a node whose parts are
 * already live.
 */
using System.Collections.Generic;

namespace LANLADOR.Foundation.Common
{
	public delegate object CreateSingleIntefaceDelegate(string interfaceId, FoundationPipe pipe); 

	public delegate object CreateComplexInterfaceDelegate(ComplexRegistrationNode complex); 

	/// <summary>
	/// Common class to simplify working with groups of repleated services.
	/// </summary>
	public interface IFoundationInterfaceService
	{
		void SetInterfaceServiceNotification(IInterfaceServiceNotification notification); 
		
		void Register<T>(string interfaceId, CreateSingleIntefaceDelegate create);

		void RegisterComplex<T>(List<string> interfaceIds, CreateComplexInterfaceDelegate create);

		void UnRegisterComplex<T>();

		void UnRegister<T>(string interfaceId);

		bool IsAvailable<T>();

		/// <summary>
		/// FoundationInterfaceService returns default(T) when no instance of T is live.
		/// </summary>
		T GetInstance<T>();

		string GetInterfaceIdForComplexType<T>();
	}
}
