/*
 * Registers the Vector3 and Vector2 OSC serializers with OscSerializer. The static constructor
 * runs once, the first time this class is instantiated or its static members are used.
 */
using Rug.Loading;
using Rug.Osc.Reflection.Serialization;
using OscNode.OpenTK.OscSerializers;

namespace OscNode.OpenTK
{
    [Name("OpenTK.LoadSerializers")]
    public class StaticLoader : ObjectBase
    {
        static StaticLoader()
        {
            OscSerializer.Register(typeof(global::OpenTK.Vector3), new Vector3OscSerializer());
            OscSerializer.Register(typeof(global::OpenTK.Vector2), new Vector2OscSerializer());
        }
    }
}
