/*
 * Plain pair of strings, Object and Name, with no logic.
 */
using Plugin.Calendars.Abstractions;
using System;

namespace Evdevio.Models
{
    public class Credits
    {
        public string Object { get; set; }
        public string Name { get; set; }
    }
}
