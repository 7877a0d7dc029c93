/*
 * Writes objects to a stream and reads them back with the binary formatter. On reading, a nested
 * binder accepts only the types reachable from T. A failed read surfaces as a
 * ThreadInterruptedException, which callers can treat as the other end closing the pipe.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace BriveTec
{
    [ComVisible(false)]
    public static class PipeMessageConverter<T> where T : class
    {
        public static void SendBinary(T serializableObject, Stream stream)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(stream, serializableObject);
            // Flushes so the whole message reaches the pipe before the call returns.
            stream.Flush();
        }

        public static T LoadFromBinary(Stream stream)
        {
            try
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Binder = new RestrictedBinder();
                // Returns null if the stream holds a different allowed type that is not a T.
                return binaryFormatter.Deserialize(stream) as T;
            }
            catch (SerializationException ex)
            {
                // Wraps every serialization failure, including a type refused by the binder, and
                // keeps the cause as the inner exception.
                throw new ThreadInterruptedException("Client Stream Closed", ex);
            }
        }

        private sealed class RestrictedBinder : SerializationBinder
        {
            /// <summary>
            /// Built once for each closed T. For PipeMessage the set holds PipeMessage and
            /// MessageOption. The string, bool and int fields and the base types Object and Enum
            /// are left out because they belong to another assembly.
            /// </summary>
            private static readonly HashSet<Type> allowedTypes = CollectTypes(typeof(T), new HashSet<Type>());

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Ignores the assembly name sent in the stream and looks the type up only in T's
                // assembly.
                Type type = typeof(T).Assembly.GetType(typeName);
                if (type == null || !allowedTypes.Contains(type))
                {
                    throw new SerializationException("Unexpected type in pipe message: " + typeName);
                }
                return type;
            }

            private static HashSet<Type> CollectTypes(Type type, HashSet<Type> types)
            {
                // The Add check stops recursion on a type already seen, so cyclic field graphs
                // end. The assembly check keeps framework types out of the set.
                if (type == null || type.Assembly != typeof(T).Assembly || !types.Add(type))
                {
                    return types;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // An array field contributes its element type, so the element type is the one
                    // that must be allowed.
                    Type fieldType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    CollectTypes(fieldType, types);
                }
                return CollectTypes(type.BaseType, types);
            }
        }
    }
}
