/*
 * Reads a colour through the OSC serializer for Vector3. It then wires a Clock and a screen-sized
 * ColorBuffer into a FrameBuffer, and keeps them bound until one line is read. A parse failure
 * prints the LoadContext's errors and returns 1.
 */
using System;
using OpenTK;
using OscNode;
using OscNode.OpenTK;
using OscNode.Rgb;
using OscNode.Rpi;
using Rug.Loading;
using Rug.Osc.Reflection.Serialization;

// Fills the framebuffer with the colour R,G,B (0 to 1) given as the one argument, until Enter is pressed.
new StaticLoader();
var context = new LoadContext();
if (OscSerializer.Get(typeof(Vector3)).TryFromString(context, args.Length > 0 ? args[0] : string.Empty, out object value) == false)
{
    Console.Error.WriteLine(string.Join(Environment.NewLine, context.Errors));
    return 1;
}
var colour = (Vector3)value;
var clock = new Clock();
var frameBuffer = new FrameBuffer();
frameBuffer.TimingSource.Target = clock;
frameBuffer.Bind();
var buffer = new ColorBuffer<ColorRgbF>(frameBuffer.Width, frameBuffer.Height);
Array.Fill(buffer.Buffer, new ColorRgbF { R = colour.X, G = colour.Y, B = colour.Z });
frameBuffer.Buffer.Target = buffer;
// Buffer.Target is set after frameBuffer.Bind, so only this Bind copies it into the binding's
// Value.
frameBuffer.Buffer.Bind();
clock.Bind();
Console.WriteLine($"Framebuffer {frameBuffer.Width}x{frameBuffer.Height}");
Console.ReadLine();
clock.Unbind();
frameBuffer.Unbind();
return 0;
