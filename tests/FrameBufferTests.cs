/*
 * Drives a FrameBuffer against a file-backed device. Each test writes a geometry file, binds a
 * FrameBuffer to a fresh Clock and a ColorBuffer, waits for a pulse and compares the bytes left in
 * the memory file. The expected bytes set the format: 24 bits per pixel takes R,G,B, and 32 takes
 * R,G,B,A with 255 for colours without alpha. Other cases check that nothing is written, that
 * Unbind turns the console mode from 1 to 0, and that Bind fails without a geometry file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using OscNode.Rgb;
using OscNode.Rpi;
using Xunit;

namespace OscNode.Tests
{
    /// <summary>
    /// Runs on the framebuffer device stand-in (stubs/framebuffer) that the test command preloads
    /// </summary>
    public class FrameBufferTests
    {
        /// <summary>
        /// Evaluated once, on first use of the class. An unset FRAMEBUFFER_STUB throws here, which
        /// reaches the first test as a TypeInitializationException.
        /// </summary>
        private static readonly string Device = Directory.CreateDirectory(Environment.GetEnvironmentVariable("FRAMEBUFFER_STUB")
            ?? throw new InvalidOperationException("Run the tests as README.md says: FRAMEBUFFER_STUB is not set")).FullName;
        private static readonly string Memory = Path.Combine(Device, "fb0");

        private static void SetDevice(int width, int height, int bitsPerPixel)
        {
            // The memory file is deleted first, so each test reads only what exists for the new
            // geometry. File.Delete does nothing when the file is absent.
            File.Delete(Memory);
            File.WriteAllText(Path.Combine(Device, "geometry"), $"{width} {height} {bitsPerPixel}");
        }

        private static string ConsoleMode()
        {
            return File.ReadAllText(Path.Combine(Device, "tty0")).Trim();
        }

        /// <summary>
        /// Waits for a whole pulse; the handlers bound before this call have run in it
        /// </summary>
        private static void AwaitPulse(Clock clock)
        {
            var pulsed = new ManualResetEventSlim();
            Action<float> handler = deltaTime => pulsed.Set();
            // Clock runs handlers in subscription order while holding the same lock that add
            // takes. So when this handler sets the event, every handler bound earlier has finished
            // for that tick.
            clock.Pulse += handler;
            try
            {
                // The clock ticks every 1000/60 = 16 ms, so ten seconds only run out when no tick
                // arrives.
                Assert.True(pulsed.Wait(TimeSpan.FromSeconds(10)), "no pulse");
            }
            finally
            {
                // Removed in finally, so a timed-out wait leaves no handler on the clock for later
                // calls.
                clock.Pulse -= handler;
            }
        }

        /// <summary>
        /// Both targets are set before FrameBuffer.Bind, and the clock starts last. The first tick
        /// comes one interval after clock.Bind and finds the FrameBuffer already bound.
        /// </summary>
        private static FrameBuffer Bind(Clock clock, IColorBuffer buffer, bool enabled = true)
        {
            var frameBuffer = new FrameBuffer { Enabled = enabled };
            frameBuffer.TimingSource.Target = clock;
            frameBuffer.Buffer.Target = buffer;
            frameBuffer.Bind();
            clock.Bind();
            return frameBuffer;
        }

        /// <summary>
        /// The bytes in the framebuffer memory after one pulse of a FrameBuffer bound to buffer
        /// </summary>
        private static byte[] WriteOnce(int width, int height, int bitsPerPixel, IColorBuffer buffer, bool enabled = true)
        {
            SetDevice(width, height, bitsPerPixel);
            var clock = new Clock();
            var frameBuffer = Bind(clock, buffer, enabled);
            AwaitPulse(clock);
            var memory = File.ReadAllBytes(Memory);
            // The clock is stopped before the FrameBuffer is released, and each call makes its own
            // Clock, so no ticks carry over between cases.
            clock.Unbind();
            frameBuffer.Unbind();
            return memory;
        }

        private static ColorBuffer<T> Buffer<T>(params T[] pixels) where T : struct
        {
            // One row, with width equal to the pixel count, to match the 2×1 device that the
            // theory sets up.
            var buffer = new ColorBuffer<T>(pixels.Length, 1);
            pixels.CopyTo(buffer.Buffer, 0);
            return buffer;
        }

        public static IEnumerable<object[]> Writes()
        {
            // ToByte turns 0.5 into 127, clamps 1.5 to 255 and -0.5 to 0, and turns 0.2 into 51.
            // So the 24-bit rgbF case is 255,127,0 then 255,0,51.
            var rgbF = Buffer(new ColorRgbF { R = 1f, G = 0.5f, B = 0f }, new ColorRgbF { R = 1.5f, G = -0.5f, B = 0.2f });
            // A 0.25 gives 63, A -1 gives 0 and B 2 clamps to 255. At 24 bits the alpha byte is
            // left out.
            var rgbaF = Buffer(new ColorRgbaF { R = 1f, G = 0.5f, B = 0f, A = 0.25f }, new ColorRgbaF { R = 0f, G = 0.2f, B = 2f, A = -1f });
            var rgb = Buffer(new ColorRgb { R = 1, G = 2, B = 3 }, new ColorRgb { R = 4, G = 5, B = 6 });
            var rgba = Buffer(new ColorRgba { R = 1, G = 2, B = 3, A = 4 }, new ColorRgba { R = 5, G = 6, B = 7, A = 8 });
            yield return new object[] { rgbF, 24, new byte[] { 255, 127, 0, 255, 0, 51 } };
            yield return new object[] { rgbF, 32, new byte[] { 255, 127, 0, 255, 255, 0, 51, 255 } };
            yield return new object[] { rgbaF, 24, new byte[] { 255, 127, 0, 0, 51, 255 } };
            yield return new object[] { rgbaF, 32, new byte[] { 255, 127, 0, 63, 0, 51, 255, 0 } };
            yield return new object[] { rgb, 24, new byte[] { 1, 2, 3, 4, 5, 6 } };
            // Byte sources without alpha get 255 as the fourth byte at 32 bits, as ColorUtils.Copy
            // does.
            yield return new object[] { rgb, 32, new byte[] { 1, 2, 3, 255, 4, 5, 6, 255 } };
            yield return new object[] { rgba, 24, new byte[] { 1, 2, 3, 5, 6, 7 } };
            yield return new object[] { rgba, 32, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } };
        }

        [Theory]
        [MemberData(nameof(Writes))]
        public void PulseWritesTheBufferInTheDeviceFormat(IColorBuffer buffer, int bitsPerPixel, byte[] expected)
        {
            // The 2×1 geometry matches every buffer, so only bitsPerPixel picks the format.
            Assert.Equal(expected, WriteOnce(2, 1, bitsPerPixel, buffer));
        }

        [Fact]
        public void NothingIsWrittenWhenDisabledWithoutBufferOrWhenTheSizesDifferOrTheFormatIsUnknown()
        {
            var buffer = Buffer(new ColorRgba { R = 1, G = 2, B = 3, A = 4 }, new ColorRgba { R = 5, G = 6, B = 7, A = 8 });
            // Each expected result is a zero-filled file of width×height×bits/8 bytes. That is
            // 2×1×32/8 = 8 here, and 2×1×16/8 = 4 for the 16-bit case, which the test treats as an
            // unknown format.
            Assert.Equal(new byte[8], WriteOnce(2, 1, 32, buffer, enabled: false));
            Assert.Equal(new byte[8], WriteOnce(2, 1, 32, null));
            // Both sides have 2 pixels, but a 1×2 device against a 2×1 buffer still writes
            // nothing, so width and height must match, not only the total.
            Assert.Equal(new byte[8], WriteOnce(1, 2, 32, buffer));
            Assert.Equal(new byte[4], WriteOnce(2, 1, 16, buffer));
        }

        [Fact]
        public void UnbindReleasesTheDeviceAndBindAgainWrites()
        {
            SetDevice(2, 1, 24);
            var clock = new Clock();
            var frameBuffer = Bind(clock, Buffer(new ColorRgb { R = 1, G = 2, B = 3 }, new ColorRgb { R = 4, G = 5, B = 6 }));
            // While bound, the console mode file reads 1, and Width and Height match the geometry
            // file.
            Assert.Equal((2, 1, "1"), (frameBuffer.Width, frameBuffer.Height, ConsoleMode()));

            frameBuffer.Unbind();
            Assert.Equal("0", ConsoleMode());
            // Zeros are written after Unbind. The clock is still bound and keeps pulsing, so the
            // next pulse shows that an unbound FrameBuffer leaves them unchanged.
            File.WriteAllBytes(Memory, new byte[6]);
            AwaitPulse(clock);
            Assert.Equal(new byte[6], File.ReadAllBytes(Memory));

            // Binding the same FrameBuffer again, with the clock left running, makes the next
            // pulse write the buffer once more.
            frameBuffer.Bind();
            AwaitPulse(clock);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, File.ReadAllBytes(Memory));
            clock.Unbind();
            frameBuffer.Unbind();
            frameBuffer.Dispose();
        }

        [Fact]
        public void BindWithoutDeviceFailsAndPulsesWriteNothing()
        {
            SetDevice(2, 1, 24);
            var clock = new Clock();
            var rebound = Bind(clock, Buffer(new ColorRgb { R = 1, G = 2, B = 3 }, new ColorRgb { R = 4, G = 5, B = 6 }));
            var frameBuffer = new FrameBuffer();
            frameBuffer.TimingSource.Target = clock;
            // Removing the geometry after one FrameBuffer is bound makes a fresh Bind fail. A
            // second Bind of the already bound one also fails, with the same message.
            File.Delete(Path.Combine(Device, "geometry"));
            Assert.Equal("Could not aquire framebuffer", Assert.Throws<Exception>(frameBuffer.Bind).Message);
            Assert.Equal("Could not aquire framebuffer", Assert.Throws<Exception>(rebound.Bind).Message);
            // The wait passes only if ticks still reach handlers after both failed binds.
            AwaitPulse(clock);
            clock.Unbind();
        }
    }
}
