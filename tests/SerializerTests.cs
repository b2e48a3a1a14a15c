/*
 * Checks the Vector3 and Vector2 serializers looked up after a StaticLoader is made. It covers
 * reading floats from OSC message arguments at a given index and writing them back, and the error
 * texts for short or mistyped input. It also covers string round trips, which keep a fixed format
 * across cultures and report parse failures to the LoadContext.
 */
using System.Globalization;
using OpenTK;
using OscNode.OpenTK;
using Rug.Loading;
using Rug.Osc;
using Rug.Osc.Reflection.Serialization;
using Xunit;

namespace OscNode.Tests
{
    public class SerializerTests
    {
        private static IOscSerializer Serializer<T>()
        {
            new StaticLoader();
            return OscSerializer.Get(typeof(T));
        }

        [Fact]
        public void Vector3FromMessageArgumentsAndBack()
        {
            var serializer = Serializer<Vector3>();
            // Starting at 1 skips the leading int 0. The three floats are read, the index ends at
            // 4 (one past the last argument used), and the error is an empty string.
            int index = 1;
            Assert.True(serializer.FromMessage(new OscMessage("/v", 0, 1f, 2.5f, -3f), ref index, out object value, out string error));
            Assert.Equal((new Vector3(1f, 2.5f, -3f), 4, string.Empty), ((Vector3)value, index, error));

            var arguments = new object[4];
            // Writing from index 1 fills slots 1 to 3 and leaves slot 0 null.
            index = 1;
            Assert.True(serializer.ToMessage(arguments, ref index, value, out error));
            Assert.Equal(new object[] { null, 1f, 2.5f, -3f }, arguments);
            Assert.Equal(4, index);
        }

        [Fact]
        public void MessageErrors()
        {
            var serializer = Serializer<Vector3>();
            // From index 1 only two of the three arguments remain, so the read fails as too few.
            int index = 1;
            Assert.False(serializer.FromMessage(new OscMessage("/v", 1f, 2f, 3f), ref index, out _, out string error));
            Assert.Equal("Too few arguments.", error);

            index = 0;
            // The int 2 is argument 1, counted from 0, and fails the check against float, which
            // .NET names Single.
            Assert.False(serializer.FromMessage(new OscMessage("/v", 1f, 2, 3f), ref index, out _, out error));
            Assert.Equal("Argument 1 is Int32 expected Single.", error);

            index = 0;
            // Two slots cannot hold three components.
            Assert.False(serializer.ToMessage(new object[2], ref index, new Vector3(), out error));
            Assert.Equal("Too few arguments.", error);
        }

        [Fact]
        public void Vector3ToStringAndBackInInvariantCulture()
        {
            var serializer = Serializer<Vector3>();
            // de-DE would write 1.5 as 1,5. The expected text uses points as decimal marks and
            // commas between components, so the output ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var text = serializer.ToString(new Vector3(1.5f, -2f, 0.25f));
            Assert.Equal("1.5,-2,0.25", text);
            Assert.True(serializer.TryFromString(new LoadContext(), text, out object value));
            Assert.Equal(new Vector3(1.5f, -2f, 0.25f), value);
        }

        [Fact]
        public void BadStringReportsToLoadContext()
        {
            var context = new LoadContext();
            // On failure the value is the default Vector3, and exactly one error is added to the
            // context.
            Assert.False(Serializer<Vector3>().TryFromString(context, "1,x,0", out object value));
            Assert.Equal(new Vector3(), value);
            Assert.StartsWith("Exception while parsing Vector3.", Assert.Single(context.Errors));
        }

        [Fact]
        public void Vector2FromMessageAndToString()
        {
            var serializer = Serializer<Vector2>();
            int index = 0;
            Assert.True(serializer.FromMessage(new OscMessage("/v", 1f, 2.5f), ref index, out object value, out _));
            Assert.Equal(new Vector2(1f, 2.5f), value);
            // Vector2 uses the same comma-joined text.
            Assert.Equal("1,2.5", serializer.ToString(value));
        }
    }
}
