/*
 * Provides static forwarders for joining two strings, filling an array from a field's initial
 * data, loading an assembly from raw image and symbol bytes, and reading the current AppDomain.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Policy;

namespace Startup
{
    internal static class PropertyAccessors
    {
        internal static string ConcatStrings(string first, string second, int key1, int key2)
        {
            return first + second;
        }

        internal static void InitializeArrayData(Array array, RuntimeFieldHandle field, int key1, int key2)
        {
            // InitializeArray needs a field that carries static initial data whose size fits the
            // array. Otherwise it throws.
            RuntimeHelpers.InitializeArray(array, field);
        }

        internal static Assembly LoadAssembly(byte[] raw, byte[] symbols, Evidence evidence, int key1, int key2)
        {
            return Assembly.Load(raw, symbols, evidence);
        }

        internal static class UiAccessors
        {
            internal static AppDomain GetCurrentDomain(int key1, int key2)
            {
                return AppDomain.CurrentDomain;
            }
        }
    }
}
