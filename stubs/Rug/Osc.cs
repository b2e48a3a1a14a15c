// Stand-in for the Rug.Osc library: the members OscNode calls.
using System;
using System.Collections.Concurrent;
using Rug.Loading;

namespace Rug.Osc
{
    public class OscMessage
    {
        private readonly object[] arguments;

        public int Count => arguments.Length;

        public object this[int index] => arguments[index];

        public OscMessage(string address, params object[] arguments)
        {
            // The address is ignored in this stub, unlike Rug.Osc, whose OscMessage keeps it as
            // its Address.
            this.arguments = arguments;
        }
    }
}

namespace Rug.Osc.Reflection
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OscMemberAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class OscMethodAttribute : Attribute
    {
    }
}

namespace Rug.Osc.Reflection.Serialization
{
    public interface IOscSerializer
    {
        int ArgumentCount { get; }

        Type[] ArgumentTypes { get; }

        string[] ArgumentNames { get; }

        Type SerializerType { get; }

        bool FromMessage(OscMessage message, ref int argumentIndex, out object value, out string errorMessage);

        bool ToMessage(object[] arguments, ref int argumentIndex, object value, out string errorMessage);

        string ToString(object value);

        bool TryFromString(LoadContext context, string valueString, out object value);
    }

    public interface IOscSerializer<T> : IOscSerializer
    {
        bool FromMessage(OscMessage message, ref int argumentIndex, out T value, out string errorMessage);

        bool ToMessage(object[] arguments, ref int argumentIndex, T value, out string errorMessage);

        string ToString(T value);

        bool TryFromString(LoadContext context, string valueString, out T value);
    }

    public static class OscSerializer
    {
        private static readonly ConcurrentDictionary<Type, IOscSerializer> serializers = new ConcurrentDictionary<Type, IOscSerializer>();

        public static void Register(Type type, IOscSerializer serializer)
        {
            serializers[type] = serializer;
        }

        public static IOscSerializer Get(Type type)
        {
            return serializers[type];
        }
    }
}
