/*
 * Pairs an integer ID with a DateTimeOffset and contains no logic.
 */
using System;

namespace Evdevio.Models
{
    public class PrenotazioneSemplice
    {
        public int ID { get; set; }
        public DateTimeOffset DataOra { get; set; }
    }
}
