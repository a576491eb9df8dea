/*
 * Runs NfcName's entry point in this process with no arguments and expects the console to show
 * exactly "false" and a newline.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace NfcName.Tests
{
    public class NfcNameTests
    {
        [Fact]
        public void PrintsFalseWhereThereIsNoProximityDevice()
        {
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(output);
            try
            {
                Assembly.Load("NfcName").EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // Restored even when the entry point throws, so later output is not lost.
                Console.SetOut(stdout);
            }

            Assert.Equal("false" + Environment.NewLine, output.ToString());
        }
    }
}
