using System;
using System.Collections.Generic;

namespace Torrimex.Obdatra.SingletonManagement
{
    /// <summary>
    /// Records the instantiation state of each of the server's singletons.
    /// </summary>
    public static class SingletonRegistry
    {
        private static readonly Dictionary<Type, InstantiationState> _States = new Dictionary<Type, InstantiationState>();

        public static void SetInstantiationState(Type singletonType, InstantiationState state)
        {
            lock (_States)
            {
                _States[singletonType] = state;
            }
        }
    }
}
