/*
 * Checks the logger's file output by writing lines that carry a fresh GUID marker and then reading
 * the current log files back. Lines reach the file after a delay, so each test waits with
 * TestSupport.WaitFor for a known line before checking the rest. The marker keeps lines from other
 * tests or earlier runs from matching.
 */
using System;
using System.IO;
using com.telbeno.common.log;
using Xunit;

namespace Program.Tests.Base
{
    public class LoggingTests
    {
        [Fact]
        public void LoggerWritesCabinetAndPlayerLinesIntoItsFolder()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var logger = LoggerFactory.getLogger(typeof(LoggingTests));
            var marker = Guid.NewGuid().ToString("N");

            // Arguments are joined with no separator added. The expected "cabinet <marker> 42"
            // gets its spaces from the " " arguments.
            logger.INFO(LogCategory.CABINET, "cabinet ", marker, " ", 42);
            logger.PLAYER_ERROR(LogCategory.GAME, "player ", marker);
            logger.EXCEPTION(LogCategory.NETWORK, new InvalidOperationException("boom"), marker);

            Assert.StartsWith(TestSupport.LogFolder, LoggerFactory.currentLogFileName);
            // The exception line, from the last of the three calls, is waited on, and the
            // exception is expected as Type(message).
            Assert.True(TestSupport.WaitFor(() => Read(LoggerFactory.currentLogFileName).Contains("InvalidOperationException(boom)")));
            var cabinet = Read(LoggerFactory.currentLogFileName);
            Assert.Contains("|INFO |LoggingTests     |", cabinet);
            Assert.Contains("|CABINET          |cabinet " + marker + " 42", cabinet);
            // Player-level lines must go only to the player file, never to the cabinet log.
            Assert.DoesNotContain("player " + marker, cabinet);

            Assert.True(TestSupport.WaitFor(() => Read(LoggerFactory.currentPlayerLogFilename).Contains("player " + marker)));
            Assert.Contains("|ERROR|LoggingTests     |", Read(LoggerFactory.currentPlayerLogFilename));
        }

        enum Flags : byte { A = 1, B = 2 }

        [Fact]
        public void ByteValuesAndUnnamedByteEnumValuesAreWrittenAsDigits()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var logger = LoggerFactory.getLogger(typeof(LoggingTests));
            var marker = Guid.NewGuid().ToString("N");

            // (byte)200 must print as 200. Flags.A | Flags.B is 3, which has no name of its own,
            // so it must print as the digit 3.
            logger.INFO(LogCategory.CABINET, "bytes ", marker, " ", (byte)200, " ", Flags.A | Flags.B, " end");

            Assert.True(TestSupport.WaitFor(() => Read(LoggerFactory.currentLogFileName).Contains("bytes " + marker)));
            Assert.Contains("bytes " + marker + " 200 3 end", Read(LoggerFactory.currentLogFileName));
        }

        static string Read(string path)
        {
            // FileShare.ReadWrite lets the file open while the logger still holds it for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
