// Stand-in for Plugin.Calendars (CClarke.Plugin.Calendars): the stand-in phone has one editable calendar that keeps its events in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Calendars.Abstractions;

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string Name { get; set; }

        public bool CanEditEvents { get; set; }
    }

    public class CalendarEventReminder
    {
        public TimeSpan TimeBefore { get; set; }
    }

    public class CalendarEvent
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Location { get; set; }

        public IList<CalendarEventReminder> Reminders { get; set; }

        public string ExternalID { get; set; }
    }

    public interface ICalendars
    {
        Task<IList<Calendar>> GetCalendarsAsync();

        Task<CalendarEvent> GetEventByIdAsync(string externalId);

        Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent);

        Task<bool> DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent);
    }
}

namespace Plugin.Calendars
{
    public static class CrossCalendars
    {
        public static ICalendars Current { get; } = new PhoneCalendars();

        class PhoneCalendars : ICalendars
        {
            readonly Calendar calendario = new Calendar { Name = "Calendario", CanEditEvents = true };
            readonly Dictionary<string, CalendarEvent> events = new Dictionary<string, CalendarEvent>();
            int lastId;

            public Task<IList<Calendar>> GetCalendarsAsync() => Task.FromResult<IList<Calendar>>(new List<Calendar> { calendario });

            public Task<CalendarEvent> GetEventByIdAsync(string externalId)
            {
                lock (events)
                    return Task.FromResult(externalId != null && events.TryGetValue(externalId, out var found) ? found : null);
            }

            public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent)
            {
                lock (events)
                {
                    if (string.IsNullOrEmpty(calendarEvent.ExternalID))
                        calendarEvent.ExternalID = (++lastId).ToString();
                    events[calendarEvent.ExternalID] = calendarEvent;
                }
                return Task.CompletedTask;
            }

            public Task<bool> DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent)
            {
                lock (events)
                    return Task.FromResult(calendarEvent?.ExternalID != null && events.Remove(calendarEvent.ExternalID));
            }
        }
    }
}
