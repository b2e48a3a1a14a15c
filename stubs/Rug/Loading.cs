// Stand-in for the Rug.Loading library: the members OscNode calls.
using System;
using System.Collections.Generic;

namespace Rug.Loading
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NameAttribute : Attribute
    {
        public NameAttribute(string name)
        {
        }
    }

    public class LoadContext
    {
        public List<string> Errors { get; } = new List<string>();

        public void Error(string message)
        {
            Errors.Add(message);
        }
    }

    public static class Loader
    {
        public static string GetTypeName(Type type)
        {
            return type.Name;
        }
    }
}
