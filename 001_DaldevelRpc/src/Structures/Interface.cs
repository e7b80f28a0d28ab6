/*
 * Describes one remotely callable interface as an ID, flags, a name and an array of procedures.
 * The definition is built by reflection from a .NET interface or read off the wire.
 * CreateDefinition picks the interface type, CreateDefinitionFromInterface numbers its methods,
 * and GetInterfaceName resolves the name from RpcAttribute or from base interfaces. Serialize and
 * Deserialize must keep the same field order, and LoadFromResponse copies IDs assigned by the
 * other side onto a locally built definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Rpc.Attributes;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Structures
{
	class Interface : ISerializable, IInterfaceProvider
	{
		public Interface()
			: this(0, string.Empty, null)
		{
		}

		public Interface(ushort id, string name, Procedure[] procedures)
		{
			ID = id;
			Name = name;
			Procedures = procedures;
		}

		public ushort ID { get; set; }
		public InterfaceFlags Flags { get; set; }
		public string Name { get; set; }
		public Procedure[] Procedures { get; set; }

		public Interface GetInterface()
		{
			return this;
		}

		public void Serialize(CustomBinaryWriter writer)
		{
			writer.Write(ID);
			writer.Write((ushort)Flags);
			// Names go through RpcName, so they are written length-prefixed, capped at 127 UTF-8
			// bytes and followed by a zero byte.
			writer.Write((RpcName)Name);
			writer.Write(Procedures);
		}

		public void Deserialize(CustomBinaryReader reader)
		{
			ID = reader.ReadUInt16();
			Flags = (InterfaceFlags)reader.ReadUInt16();
			Name = reader.Read<RpcName>();
			Procedures = reader.ReadArray<Procedure>();
		}

		/// <summary>
		/// Procedures are matched by name; a local procedure with no same-named entry in the
		/// response keeps its current ID, and procedures found only in the response are not added.
		/// </summary>
		public void LoadFromResponse(Interface @interface)
		{
			ID = @interface.ID;

			foreach (Procedure procedure in Procedures)
			{
				Procedure match = @interface.Procedures.Where(p => p.Name == procedure.Name).FirstOrDefault();

				if (match != null)
					procedure.ID = match.ID;
			}
		}

		public override string ToString()
		{
			return Name;
		}

		public static string GetInterfaceName(Type interfaceType)
		{
			RpcAttribute attribute = interfaceType.GetTypeInfo().GetCustomAttribute<RpcAttribute>();

			if (attribute == null)
			{
				// Without an attribute, use the name found
				// in the first base interface
				foreach (Type type in interfaceType.GetInterfaces())
				{
					// The recursive call falls back to the type's own name, so for a named type it
					// never returns null and the first interface listed by GetInterfaces decides
					// the name.
					string nameInBaseInterface = GetInterfaceName(type);

					if (nameInBaseInterface != null)
						return nameInBaseInterface;
				}
			}

			return attribute?.GetName(interfaceType.GetTypeInfo()) ?? interfaceType.GetTypeInfo().Name;
		}

		public static Interface CreateDefinition(object obj)
		{
			return CreateDefinition(obj.GetType());
		}

		public static Interface CreateDefinition(Type type)
		{
			Type interfaceType;

			if (type.GetTypeInfo().IsInterface)
			{
				interfaceType = type;
			}
			else
			{
				Type[] interfaces = type.GetInterfaces();

				// A class with exactly one interface uses it whatever its attributes; with
				// several, the first marked with RpcAttribute wins, e.g. IFoo over IDisposable
				// when only IFoo carries it.
				interfaceType = interfaces.Length == 1 ? interfaces[0] :
					interfaces.FirstOrDefault(i => i.GetTypeInfo().IsDefined(typeof(RpcAttribute)));
			}

			return CreateDefinitionFromInterface(interfaceType);
		}

		private static Interface CreateDefinitionFromInterface(Type interfaceType)
		{
			List<Procedure> procedures = new List<Procedure>();

			// Procedure IDs are the 0-based position in GetMethods order, so reordering methods
			// changes the IDs sent on the wire.
			foreach (MethodInfo method in interfaceType.GetMethods())
				procedures.Add(CreateProcedureFromMethod(method, (ushort)procedures.Count));

			return new Interface
			{
				Name = GetInterfaceName(interfaceType),
				Procedures = procedures.ToArray()
			};
		}

		private static Procedure CreateProcedureFromMethod(MethodInfo method, ushort id, string defaultName = null)
		{
			string name = method.GetCustomAttribute<RpcAttribute>()?.GetName(method) ?? defaultName ?? method.Name;
			return new Procedure(id, name, method);
		}
	}
}
