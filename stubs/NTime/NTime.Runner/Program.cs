// Stand-in for NTime: the host's part of the NTime program, run as NTime.Runner ASSEMBLY.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using NTime.Framework;

namespace NTime.Runner
{
    /// <summary>
    /// Loads the assembly named by the first argument and runs every [TimerFixture] class in it.
    /// Exits 1 when a timed test throws; a test slower than expected is only reported.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            bool failed = false;
            foreach (Type fixture in Assembly.LoadFrom(args[0]).GetTypes().Where(t => t.IsDefined(typeof(TimerFixtureAttribute))))
            {
                object instance = Activator.CreateInstance(fixture);
                MethodInfo[] methods = fixture.GetMethods();
                Run<TimerFixtureSetUpAttribute>(instance, methods);
                foreach (MethodInfo test in methods.Where(m => m.IsDefined(typeof(TimerDurationTestAttribute))))
                {
                    TimerDurationTestAttribute expected = test.GetCustomAttribute<TimerDurationTestAttribute>();
                    Run<TimerSetUpAttribute>(instance, methods);
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    try
                    {
                        test.Invoke(instance, null);
                        stopwatch.Stop();
                        double measured = stopwatch.Elapsed.TotalMilliseconds;
                        Console.WriteLine("{0}: {1:F1} {2}, expected {3} {2}: {4}", test.Name, measured, expected.Unit,
                            expected.Duration, measured <= expected.Duration ? "within" : "slower");
                    }
                    catch (TargetInvocationException e)
                    {
                        failed = true;
                        Console.WriteLine("{0}: failed: {1}", test.Name, e.InnerException);
                    }
                    Run<TimerTearDownAttribute>(instance, methods);
                }
                Run<TimerFixtureTearDownAttribute>(instance, methods);
            }
            return failed ? 1 : 0;
        }

        private static void Run<TAttribute>(object instance, MethodInfo[] methods) where TAttribute : Attribute
        {
            foreach (MethodInfo method in methods.Where(m => m.IsDefined(typeof(TAttribute))))
            {
                method.Invoke(instance, null);
            }
        }
    }
}
