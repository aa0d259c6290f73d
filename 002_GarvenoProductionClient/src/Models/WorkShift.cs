/*
 * Two plain entity classes keyed by int ids. A work shift holds a code, name, color, description
 * and enabled flag, its start and end as TimeSpan values, and an array of breaks. Each break
 * likewise holds a name, description, start and end.
 */
using Garveno.Client.Models;
using System;

namespace Garveno.ProductionClient.Models
{
    public class WorkShift : IEntity<int>
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        public string Description { get; set; }

        public bool IsEnabled { get; set; }

        public TimeSpan StartTimeSpan { get; set; }

        public TimeSpan EndTimeSpan { get; set; }

        public WorkShiftBreakTime[] BreakTimes { get; set; }
    }

    public class WorkShiftBreakTime : IEntity<int>
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public TimeSpan StartTimeSpan { get; set; }

        public TimeSpan EndTimeSpan { get; set; }
    }
}
