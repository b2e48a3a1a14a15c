/*
 * Copies a bound color buffer to a native frame buffer each time a bound timing source pulses.
 * Bind resolves both bindings, attaches Run to the pulse and, when Available, opens a fresh
 * NativeFrameBuffer. Unbind detaches Run, unbinds the bindings and releases it. Run drops the
 * frame unless every precondition holds. It then converts pixels into a cached RGB or RGBA array
 * that matches the device format, or copies them directly when the types already match.
 */
using System;
using OscNode.Rgb;
using Rug.Loading;
using Rug.Osc.Reflection;

namespace OscNode.Rpi
{
    [Name("Rpi.FrameBuffer")]
    public class FrameBuffer : ObjectBase, IDisposable
    {
        /// <summary>
        /// Set only in the constructor, from whether the runtime reports a Unix platform; it gates
        /// both opening the native buffer and Run.
        /// </summary>
        [OscMember]
        public bool Available { get; }
        [OscMember]
        public ObjectBinding<IColorBuffer> Buffer { get; }
        [OscMember]
        public ObjectBinding<IPulse> TimingSource { get; }
        /// <summary>
        /// Reports 0 while no native buffer is open, such as before Bind or after Unbind.
        /// </summary>
        [OscMember]
        public Int32 Height => nativeFrameBuffer?.Height ?? 0;
        [OscMember]
        public Int32 Width => nativeFrameBuffer?.Width ?? 0;

        private NativeFrameBuffer nativeFrameBuffer;
        /// <summary>
        /// The scratch arrays start empty so that the first frame allocates them, and later frames
        /// reuse them.
        /// </summary>
        private ColorRgb[] colorRgb = new ColorRgb[0];
        private ColorRgba[] colorRgba = new ColorRgba[0];
        public FrameBuffer()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Available = true;
            }
            else
            {
                Available = false;
            }
            Buffer = new ObjectBinding<IColorBuffer>(this);
            TimingSource = new ObjectBinding<IPulse>(this);
        }
        [OscMethod]
        public override void Bind()
        {
            base.Bind();
            Buffer.Bind();
            TimingSource.Bind();
            // Run is attached even when Available is false, in which case it returns at once;
            // TimingSource.Value must have resolved by now or this dereference throws.
            TimingSource.Value.Pulse += Run;
            if (Available == false)
            {
                return;
            }
            // Releases any native buffer from an earlier Bind, so binding twice replaces the
            // mapping. If the constructor below throws, the field stays null and Run skips frames.
            Dispose();
            nativeFrameBuffer = new NativeFrameBuffer();
        }
        public void Dispose()
        {
            nativeFrameBuffer?.Dispose();
            // Nulling the field makes Dispose repeatable and signals Run that there is nothing to
            // draw to.
            nativeFrameBuffer = null;
        }
        [OscMethod]
        public override void Unbind()
        {
            base.Unbind();
            // Detaches from the pulse source before its binding is released, while Value still
            // refers to the object Run was added to.
            TimingSource.Value.Pulse -= Run;
            TimingSource.Unbind();
            Buffer.Unbind();
            Dispose();
        }
        private void Run(float deltaTime)
        {
            if (Enabled == false)
            {
                return;
            }
            if (Available == false)
            {
                return;
            }
            if (nativeFrameBuffer == null)
            {
                return;
            }
            var buffer = Buffer.Value;
            if (buffer == null)
            {
                return;
            }
            // There is no scaling or cropping: a 640x480 buffer on a 1920x1080 device writes
            // nothing.
            if (buffer.Width != nativeFrameBuffer.Width ||
                buffer.Height != nativeFrameBuffer.Height)
            {
                return;
            }
            // Both scratch arrays are resized together to BufferSize, so each copy below writes
            // exactly BufferSize pixels.
            if (colorRgb.Length != buffer.BufferSize)
            {
                colorRgb = new ColorRgb[buffer.BufferSize];
                colorRgba = new ColorRgba[colorRgb.Length];
            }
            // Buffers whose element type matches none of the four checks are never written.
            if (buffer is ColorBuffer<ColorRgbF>)
            {
                var buf = (ColorBuffer<ColorRgbF>)buffer;
                switch (nativeFrameBuffer.Format)
                {
                    // Unknown means the pixel stride was neither 3 nor 4 bytes, so the frame is
                    // dropped.
                    case FrameBufferFormat.Unknown:
                        break;
                    case FrameBufferFormat.RGB24:
                        ColorUtils.Copy(buf.Buffer, colorRgb);
                        ColorUtils.CopyToPointer(colorRgb, colorRgb.Length, nativeFrameBuffer.Pointer);
                        break;
                    case FrameBufferFormat.RGBA32:
                        ColorUtils.Copy(buf.Buffer, colorRgba);
                        ColorUtils.CopyToPointer(colorRgba, colorRgba.Length, nativeFrameBuffer.Pointer);
                        break;
                    default:
                        // NativeFrameBuffer assigns only defined values or Unknown, so this is
                        // reached only if the enum gains members.
                        throw new ArgumentOutOfRangeException();
                }
            }
            if (buffer is ColorBuffer<ColorRgbaF>)
            {
                var buf = (ColorBuffer<ColorRgbaF>)buffer;
                switch (nativeFrameBuffer.Format)
                {
                    case FrameBufferFormat.Unknown:
                        break;
                    case FrameBufferFormat.RGB24:
                        ColorUtils.Copy(buf.Buffer, colorRgb);
                        ColorUtils.CopyToPointer(colorRgb, colorRgb.Length, nativeFrameBuffer.Pointer);
                        break;
                    case FrameBufferFormat.RGBA32:
                        ColorUtils.Copy(buf.Buffer, colorRgba);
                        ColorUtils.CopyToPointer(colorRgba, colorRgba.Length, nativeFrameBuffer.Pointer);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            if (buffer is ColorBuffer<ColorRgb>)
            {
                var buf = (ColorBuffer<ColorRgb>)buffer;
                switch (nativeFrameBuffer.Format)
                {
                    case FrameBufferFormat.Unknown:
                        break;
                    case FrameBufferFormat.RGB24:
                        // The source already has the device layout, so it is copied from its own
                        // array without the scratch array.
                        ColorUtils.CopyToPointer(buf.Buffer, buf.Buffer.Length, nativeFrameBuffer.Pointer);
                        break;
                    case FrameBufferFormat.RGBA32:
                        ColorUtils.Copy(buf.Buffer, colorRgba);
                        ColorUtils.CopyToPointer(colorRgba, colorRgba.Length, nativeFrameBuffer.Pointer);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            if (buffer is ColorBuffer<ColorRgba>)
            {
                var buf = (ColorBuffer<ColorRgba>)buffer;
                switch (nativeFrameBuffer.Format)
                {
                    case FrameBufferFormat.Unknown:
                        break;
                    case FrameBufferFormat.RGB24:
                        ColorUtils.Copy(buf.Buffer, colorRgb);
                        ColorUtils.CopyToPointer(colorRgb, colorRgb.Length, nativeFrameBuffer.Pointer);
                        break;
                    case FrameBufferFormat.RGBA32:
                        // This is the same direct copy as the RGB case, with no conversion.
                        ColorUtils.CopyToPointer(buf.Buffer, buf.Buffer.Length, nativeFrameBuffer.Pointer);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
