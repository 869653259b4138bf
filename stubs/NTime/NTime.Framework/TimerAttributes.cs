// Stand-in for NTime: the attributes of NTime.Framework that the timing fixture uses, read by
// NTime.Runner beside this folder.
using System;

namespace NTime.Framework
{
    /// <summary>
    /// Unit of a timed test's expected and measured duration.
    /// </summary>
    public enum TimePeriod
    {
        Millisecond
    }

    /// <summary>
    /// Marks a class whose timed tests the runner runs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TimerFixtureAttribute : Attribute
    {
    }

    /// <summary>
    /// Runs once before the fixture's timed tests.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TimerFixtureSetUpAttribute : Attribute
    {
    }

    /// <summary>
    /// Runs once after the fixture's timed tests.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TimerFixtureTearDownAttribute : Attribute
    {
    }

    /// <summary>
    /// Runs before each timed test, outside the measured time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TimerSetUpAttribute : Attribute
    {
    }

    /// <summary>
    /// Runs after each timed test, outside the measured time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TimerTearDownAttribute : Attribute
    {
    }

    /// <summary>
    /// A test timed by the runner and expected to take at most duration, in Unit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TimerDurationTestAttribute : Attribute
    {
        public TimerDurationTestAttribute(int duration)
        {
            Duration = duration;
        }

        public int Duration { get; private set; }

        public TimePeriod Unit { get; set; }
    }
}
