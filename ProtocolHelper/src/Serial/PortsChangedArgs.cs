/*
 * Event data pairing an EventType with an array of serial port names. Both are set once in the
 * constructor, and the array is kept as passed, not copied.
 */
using System;

namespace ProtocolHelper.Serial
{
    /// <summary>
    /// Event args used by HotPlug serial ports class
    /// </summary>
    public class PortsChangedArgs : EventArgs
    {
        private readonly EventType _eventType;
        private readonly string[] _serialPorts;

        public PortsChangedArgs(EventType eventType, string[] serialPorts)
        {
            _eventType = eventType;
            _serialPorts = serialPorts;
        }

        public string[] SerialPorts => _serialPorts;
        public EventType EventType => _eventType;
    }
}
