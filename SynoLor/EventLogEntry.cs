/*
 * An empty class with only a parameterless constructor and no data.
 */
namespace SynoLor
{
    public class EventLogEntry
    {
        public EventLogEntry()
        {
        }
    }
}
