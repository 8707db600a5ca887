/*
 * Receives notice, by interface id, when an interface becomes available or is removed.
 */
using System;
using System.Collections.Generic;

namespace LANLADOR.Foundation.Common
{
    public interface IInterfaceServiceNotification
    {
        void NewInterfaceAvailable(String interfaceId);

        void InterfaceRemoved(String interfaceId);
    }
}
