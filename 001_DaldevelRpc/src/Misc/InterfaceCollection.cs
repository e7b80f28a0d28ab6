/*
 * Keeps interfaces in an array indexed by their ID, so a lookup by ID is a bounds check plus a
 * null test, while a lookup by name scans every slot. Add numbers a new interface with the next
 * index past the array's end and numbers its procedures by position, then stores it through Set.
 * Set places any interface at its own ID, growing the array and leaving null gaps.
 * TryGetProcedureIDs maps names and a method signature back to the numeric IDs carried in call
 * messages.
 */
using System;
using System.Linq;
using Daldevel.Rpc.Structures;
using System.Reflection;
using Daldevel.Rpc.Utils;

namespace Daldevel.Rpc.Misc
{
    internal class InterfaceCollection<T> where T : class, IInterfaceProvider
    {
        public bool HasInterface(ushort interfaceID)
        {
            // IDs past the end, and slots left null by Set, report false.
            return interfaceID < interfaces.Length && interfaces[interfaceID] != null;
        }
        
        public bool HasProcedure(ushort interfaceID, ushort procedureID)
        {
            return HasInterface(interfaceID) && procedureID < interfaces[interfaceID].GetInterface().Procedures.Length;
        }

        public bool TryGetInterface(string name, out T @interface)
        {
            @interface = GetInterface(name);
            return @interface != null;
        }

        public bool TryGetProcedure(ushort interfaceID, ushort procedureID, out T @interface, out Procedure procedure)
        {
            if (HasProcedure(interfaceID, procedureID))
            {
                @interface = interfaces[interfaceID];
                procedure = @interface.GetInterface().Procedures[procedureID];
                return true;
            }
            else
            {
                @interface = null;
                procedure = null;
                return false;
            }
        }

        /// <summary>
        /// A procedure matches only when its name and its exact sequence of parameter types agree,
        /// so overloads that share a name resolve to different IDs, and the first match wins. If
        /// the interface is found but no procedure matches, the method returns false with
        /// interfaceID already set.
        /// </summary>
        public bool TryGetProcedureIDs(string interfaceName, string procedureName, MethodInfo methodInfo, out ushort interfaceID, out ushort procedureID)
        {
            interfaceID = 0;
            procedureID = 0;

            if (TryGetInterface(interfaceName, out T @interface))
            {
                interfaceID = @interface.GetInterface().ID;

                for (int i = 0; i < @interface.GetInterface().Procedures.Length; i++)
                {
                    Procedure p = @interface.GetInterface().Procedures[i];

                    if (p.Name == procedureName)
                    {
                        Type[] ourParameterTypes = methodInfo.GetParameterTypes();
                        Type[] calleeParameterTypes = p.MethodInfo.GetParameterTypes();

                        if (calleeParameterTypes.SequenceEqual(ourParameterTypes))
                        {
                            procedureID = (ushort)i;
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }

        public void Set(T @interface)
        {
            EnsureRoomForID(@interface.GetInterface().ID);

            interfaces[@interface.GetInterface().ID] = @interface;
        }

        public void SetRange(System.Collections.Generic.IEnumerable<T> interfaces)
        {
            foreach (var i in interfaces)
            {
                Set(i);
            }
        }

        public T Add(T @interface)
        {
            // An interface whose name is already present is not added again. The stored one is
            // returned and the argument's IDs are left untouched.
            if (HasInterface(@interface.GetInterface().Name))
            {
                return GetInterface(@interface.GetInterface().Name);
            }
            else
            {
                // For example, with slots 0 to 5 in use, the new interface gets ID 6 and its
                // procedures get 0, 1, 2 in array order.
                @interface.GetInterface().ID = (ushort)interfaces.Length;

                for (int i = 0; i < @interface.GetInterface().Procedures.Length; i++)
                {
                    @interface.GetInterface().Procedures[i].ID = (ushort)i;
                }
            }

            Set(@interface);

            return @interface;
        }

        public void AddRange(T[] interfaces)
        {
            foreach (var p in interfaces)
            {
                Add(p);
            }
        }

        void EnsureRoomForID(int id)
        {
            // The array only grows, to exactly id + 1 slots. An ID inside the array leaves the
            // size unchanged, and Set overwrites that slot.
            int length = Math.Max(id + 1, interfaces.Length);

            if (length > interfaces.Length)
            {
                Array.Resize(ref interfaces, length);
            }
        }

        T GetInterface(string name)
        {
            // The null-conditional access skips null slots.
            return interfaces.FirstOrDefault(i => (i as IInterfaceProvider)?.GetInterface()?.Name == name);
        }

        bool HasInterface(string name)
        {
            return interfaces.Any(i => (i as IInterfaceProvider)?.GetInterface().Name == name);
        }

        T[] interfaces = new T[0];
    }

    internal class InterfaceCollection : InterfaceCollection<Interface> { }
}
