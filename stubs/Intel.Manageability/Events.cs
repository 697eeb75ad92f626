// Stand-in for Intel.Manageability.Events (Intel AMT High Level API): the simulated device's hardware event log,
// written to by its power actions (Power.cs).
using System;
using System.Collections.Generic;

namespace Intel.Manageability.Events
{
    public class EventField
    {
        public string Description { get; internal set; }
    }

    public class Record
    {
        public DateTime TimeStamp { get; internal set; }
        public string Message { get; internal set; }
        public EventField Severity { get; internal set; }
        public EventField SensorType { get; internal set; }
        public EventField Entity { get; internal set; }
        public EventField EventType { get; internal set; }
        public EventField EventOffset { get; internal set; }
        public byte DeviceAddress { get; internal set; }
        public byte EntityInstance { get; internal set; }
    }

    public class EventLog
    {
        private List<Record> records = new List<Record>();

        public List<Record> GetAllRecords()
        {
            lock (records)
            {
                return new List<Record>(records);
            }
        }

        public void ClearLog()
        {
            lock (records)
            {
                records.Clear();
            }
        }

        internal void Add(string message, string severity, string sensorType, string entity, string offset)
        {
            Record r = new Record
            {
                TimeStamp = DateTime.Now,
                Message = message,
                Severity = new EventField { Description = severity },
                SensorType = new EventField { Description = sensorType },
                Entity = new EventField { Description = entity },
                EventType = new EventField { Description = "Sensor-specific" },
                EventOffset = new EventField { Description = offset },
                DeviceAddress = 0x21,
                EntityInstance = 0
            };
            lock (records)
            {
                records.Add(r);
            }
        }
    }

    public class EventManager
    {
        public EventLog Log { get; private set; }

        internal EventManager()
        {
            Log = new EventLog();
        }
    }
}
