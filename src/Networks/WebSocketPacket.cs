using Newtonsoft.Json.Linq;

namespace Messenger.Networks
{
    /// <summary>
    /// One websocket frame "type:::{"name":..., "args":[...]}" as Transport.DecodePacket splits
    /// it: the frame type, the event name and the first element of args.
    /// </summary>
    public class WebSocketPacket
    {
        public int type;
        public string name;
        public JToken data;
    }
}
