using System;

using Rug.Osc;
using Rug.Osc.Reflection;
using Rug.Osc.Reflection.Serialization;
using Rug.Loading;

namespace OscNode.OpenTK.OscSerializers
{
    /// <summary>
    /// Maps a Vector3 to three consecutive float OSC arguments, X, Y then Z, and to the comma text
    /// form used by Helper.
    /// </summary>
    class Vector3OscSerializer : IOscSerializer<global::OpenTK.Vector3>
    {
        private const string TooFewArguments = "Too few arguments.";
        private const string UnexpectedArgument = "Argument {0} is {1} expected {2}.";

        /// <summary>
        /// Gets the number of arguments this serializer returns and expects 
        /// </summary>
        public int ArgumentCount
        {
            get { return 3; }
        }

        /// <summary>
        /// Gets the argument types for this serializer in order
        /// </summary>
        public Type[] ArgumentTypes
        {
            // A new array is built on every call, so a caller that changes it affects no other
            // caller.
            get { return new Type[] { typeof(float), typeof(float), typeof(float) }; }
        }

        /// <summary>
        /// Gets the argument names for this serializer in order
        /// </summary>
        public string[] ArgumentNames
        {
            get
            {
                return new string[] { "X", "Y", "Z" };
            }
        }

        /// <summary>
        /// Gets serializer type for the object it serializes and deserializes
        /// </summary>
        public Type SerializerType
        {
            get { return typeof(global::OpenTK.Vector3); }
        }

        /// <summary>
        /// Converts the osc bundle values into an object
        /// </summary>
        /// <param name="message">The osc message to extract the arguments from</param>
        /// <param name="argumentIndex">The arguement index. On completion this will be the last argument index of the last property</param>
        /// <param name="value">The deserialized value of the messages arguments</param>
        /// <param name="errorMessage">If the return value is true this value is empty otherwise it contains the error message</param>
        /// <returns>
        /// True on success.
        /// False on failure and sets the error message to why the deserialize failed
        /// </returns>
        public bool FromMessage(OscMessage message, ref int argumentIndex, out object value, out string errorMessage)
        {
            global::OpenTK.Vector3 localValue;

            bool res = FromMessage(message, ref argumentIndex, out localValue, out errorMessage);

            value = localValue;

            return res;
        }

        /// <summary>
        /// Converts the osc message values into an object
        /// </summary>
        /// <param name="message">The osc message to extract the arguments from</param>
        /// <param name="argumentIndex">The arguement index. On completion this will be the last argument index of the last property</param>
        /// <param name="value">The deserialized value of the messages arguments</param>
        /// <param name="errorMessage">If the return value is true this value is empty otherwise it contains the error message</param>
        /// <returns>
        /// True on success.
        /// False on failure and sets the error message to why the deserialize failed
        /// </returns>
        public bool FromMessage(OscMessage message, ref int argumentIndex, out global::OpenTK.Vector3 value, out string errorMessage)
        {
            // Bounds are checked before the loop, so indexing cannot run past the message end. For
            // example, index 3 in a five-argument message fails because 3 + 3 > 5.
            float[] values = new float[this.ArgumentCount];

            if (argumentIndex + this.ArgumentCount > message.Count)
            {
                errorMessage = TooFewArguments;
                value = new global::OpenTK.Vector3();
                return false;
            }

            for (int i = 0; i < values.Length; i++)
            {
                // Only boxed floats are accepted; an int or double argument fails rather than
                // being converted. On this failure argumentIndex has already moved past any
                // component read before it.
                if (message[argumentIndex] is float == false)
                {
                    errorMessage = string.Format(UnexpectedArgument, argumentIndex, Loader.GetTypeName(message[argumentIndex].GetType()), Loader.GetTypeName(typeof(float)));
                    value = new global::OpenTK.Vector3();
                    return false;
                }

                // On success argumentIndex ends one past Z, e.g. 3 becomes 6, so the next property
                // starts there.
                values[i] = (float)message[argumentIndex++];
            }

            value = new global::OpenTK.Vector3(values[0], values[1], values[2]);
            errorMessage = string.Empty;
            return true;
        }


        /// <summary>
        /// Converts the object properties into a set of arguments
        /// </summary>
        /// <param name="arguments">The osc argument array</param>
        /// <param name="argumentIndex">The arguement index. On completion this will be the last argument index of the last property</param>
        /// <param name="value">Value to convert</param>
        /// <param name="errorMessage">If the return value is true this value is empty otherwise it contains the error message</param>
        /// <returns>
        /// True on success.
        /// False on failure and sets the error message to why the deserialize failed
        /// </returns>
        public bool ToMessage(object[] arguments, ref int argumentIndex, object value, out string errorMessage)
        {
            // The unboxing cast throws if value is null or not a Vector3.
            return ToMessage(arguments, ref argumentIndex, (global::OpenTK.Vector3)value, out errorMessage);
        }

        /// <summary>
        /// Converts the object properties into a set of arguments
        /// </summary>
        /// <param name="arguments">The osc argument array</param>
        /// <param name="argumentIndex">The arguement index. On completion this will be the last argument index of the last property</param>
        /// <param name="value">Value to convert</param>
        /// <param name="errorMessage">If the return value is true this value is empty otherwise it contains the error message</param>
        /// <returns>
        /// True on success.
        /// False on failure and sets the error message to why the deserialize failed
        /// </returns>
        public bool ToMessage(object[] arguments, ref int argumentIndex, global::OpenTK.Vector3 value, out string errorMessage)
        {
            // Checked before writing, so on failure the array is left unchanged and argumentIndex
            // does not move.
            if (argumentIndex + this.ArgumentCount > arguments.Length)
            {
                errorMessage = TooFewArguments;
                return false;
            }

            arguments[argumentIndex++] = value.X;
            arguments[argumentIndex++] = value.Y;
            arguments[argumentIndex++] = value.Z;

            errorMessage = string.Empty;
            return true;
        }



        public string ToString(global::OpenTK.Vector3 value)
        {
            return Rug.Helper.SerializeVector3(value);
        }

        public string ToString(object value)
        {
            // Unlike the ToMessage cast, a wrong type here raises ArgumentException with a
            // readable message.
            if (value is global::OpenTK.Vector3 == false)
            {
                throw new ArgumentException(string.Format("Value is not a {0}", "Vector3"), "value");
            }

            return ToString((global::OpenTK.Vector3)value);
        }


        /// <summary>
        /// Any parse failure, including null text or too few components, is reported to context and
        /// yields a zero vector instead of throwing.
        /// </summary>
        public bool TryFromString(LoadContext context, string valueString, out global::OpenTK.Vector3 value)
        {
            try
            {
                value = Rug.Helper.DeserializeVector3(valueString);

                return true;
            }
            catch (Exception ex)
            {
                context.Error(string.Format("Exception while parsing {0}. {1}", "Vector3", ex.Message));

                value = new global::OpenTK.Vector3();
                return false;
            }
        }

        public bool TryFromString(LoadContext context, string valueString, out object value)
        {
            global::OpenTK.Vector3 localValue;

            bool res = TryFromString(context, valueString, out localValue);

            value = localValue;

            return res;
        }
    }
}
