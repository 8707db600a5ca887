using System;
using System.Collections.Generic;

namespace LANLADOR.Foundation.Common
{
    /// <summary>
    /// Callbacks fired as interface ids appear on or leave the network.
    /// </summary>
    public interface IInterfaceServiceNotification
    {
        void NewInterfaceAvailable(String interfaceId);

        void InterfaceRemoved(String interfaceId);
    }

    public interface IFoundationInterfaceService
    {
        /// <summary>
        /// Registers a factory under a single interface id for type T.
        /// </summary>
        void Register<T>(String interfaceId, CreateSingleIntefaceDelegate create);

        /// <summary>
        /// Registers one factory that depends on several interface ids together.
        /// </summary>
        void RegisterComplex<T>(List<String> interfaceIds, CreateComplexInterfaceDelegate create);

        void UnRegister<T>(String interfaceId);

        /// <summary>
        /// Reports whether an instance of T can currently be obtained.
        /// </summary>
        Boolean IsAvailable<T>();

        T GetInstance<T>();
    }
}
