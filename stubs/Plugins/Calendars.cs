// Stand-in for Plugin.Calendars (CClarke.Plugin.Calendars): the stand-in phone has two editable calendars that keep their events
// in memory; it prints one line each time an event is added or removed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Calendars.Abstractions;
using StandIn;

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
            readonly List<Calendar> calendari = new List<Calendar> { new Calendar { Name = "Calendario", CanEditEvents = true }, new Calendar { Name = "Lavoro", CanEditEvents = true } };
            readonly Dictionary<string, CalendarEvent> events = new Dictionary<string, CalendarEvent>();
            int lastId;

            /// <summary>
            /// Always the same two calendars, not the device's.
            /// </summary>
            public Task<IList<Calendar>> GetCalendarsAsync() => Task.FromResult<IList<Calendar>>(new List<Calendar>(calendari));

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
                Phone.Show($"calendar: {calendar.Name} {calendarEvent.Start:yyyy-MM-dd HH:mm} {calendarEvent.Name}");
                return Task.CompletedTask;
            }

            public Task<bool> DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent)
            {
                bool tolto;
                lock (events)
                    tolto = calendarEvent?.ExternalID != null && events.Remove(calendarEvent.ExternalID);
                if (tolto)
                    Phone.Show($"calendar removed: {calendarEvent.ExternalID}");
                return Task.FromResult(tolto);
            }
        }
    }
}
