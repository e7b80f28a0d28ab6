/*
 * Attribute that marks a method, property or interface for RPC, with an optional explicit name.
 * GetName falls back to the member's own name when no name was given.
 */
using System;
using System.Reflection;

namespace Daldevel.Rpc.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Interface)]
    public class RpcAttribute : Attribute
    {
        private readonly string name;

        public RpcAttribute(string name = null)
        {
            this.name = name;
        }

        public string GetName(MemberInfo info)
        {
            return name ?? info.Name;
        }
    }
}
