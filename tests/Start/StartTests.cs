/*
 * Checks that booting with the project assembly runs its runtime-initialize methods: within ten
 * frames, they turn off the developer console flags that were set on beforehand.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Program.Tests.Start
{
    public class StartTests : EngineRun
    {
        [Fact]
        public void BootRunsTheProjectsRuntimeInitializeMethods()
        {
            Debug.developerConsoleEnabled = true;
            Debug.developerConsoleVisible = true;

            EngineLoop.Boot(null, Assembly.Load("Program"));
            EngineLoop.Run(10);

            Assert.False(Debug.developerConsoleEnabled);
            Assert.False(Debug.developerConsoleVisible);
        }
    }
}
