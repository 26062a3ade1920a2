/*
 * One realtime event from the stream. Property holds the parameter id to update, with its new
 * Value and a Timestamp string; all of them default to empty.
 */
namespace EasyIoTCloud.Data
{
    public class EventItem
    {
        public EventItem()
        {
            Address = "";
            Property = "";
            Value = "";
            Timestamp = "";
        }

        public string Address { get; set; }

        public string Property { get; set; }

        public string Value { get; set; }

        public string Timestamp { get; set; }
    }
}
