/*
 * Runs end-to-end xUnit tests of the hquery command-line tool by launching its built DLL through
 * dotnet and checking the exit code, standard output and standard error. XML comes in on standard
 * input or through temporary files made by TempFile. Each Run call starts a fresh process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Mivira.XmlQuery.Tests
{
    public class HqueryTests
    {
        // Runs the built hquery.dll as its own process, since usage and failures call Environment.Exit.
        static (int Code, string Out, string Err) Run(string input, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "hquery.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            // Standard error is read asynchronously while standard output is drained, so neither
            // pipe can fill up and stall the child.
            var err = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Carriage returns are stripped so the expected strings, written with bare newlines,
            // match on any platform.
            return (process.ExitCode, output.Replace("\r", ""), err.Result);
        }

        static string TempFile(string xml)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            return path;
        }

        [Fact]
        public void QueriesStandardInputInOrder()
        {
            var result = Run("<r><b id='1'>x<i>y</i></b><b id='2'>z</b></r>", "-q", "//b", "-q", "//b/@id");
            // An element's value includes descendant text, giving "xy". Each query's results come
            // out in full before the next query runs.
            Assert.Equal((0, "xy\nz\n1\n2\n"), (result.Code, result.Out));
        }

        [Fact]
        public void QueriesFilesInCommandLineOrder()
        {
            var result = Run("", "-q", "//t", TempFile("<t>second</t>"), TempFile("<t>first</t>"));
            Assert.Equal((0, "second\nfirst\n"), (result.Code, result.Out));
        }

        [Fact]
        public void MissingQueryShowsUsageAndExits1()
        {
            foreach (var args in new[] { new string[0], new[] { "-q" } })
            {
                var result = Run("", args);
                Assert.Equal(1, result.Code);
                Assert.StartsWith("usage: hquery", result.Err);
            }
        }

        [Fact]
        public void FailureExits2AndStopsLaterFiles()
        {
            // Output up to the failing file is kept. The file after it is never read.
            var result = Run("", "-q", "//t", TempFile("<t>a</t>"), "missing.xml", TempFile("<t>b</t>"));
            Assert.Equal((2, "a\n"), (result.Code, result.Out));
            Assert.Contains("missing.xml", result.Err);
            // An undeclared namespace prefix in the query is also expected to fail with code 2.
            Assert.Equal(2, Run("<r/>", "-q", "//x:r").Code);
        }

        [Fact]
        public void ExternalEntityIsNotFetched()
        {
            var secret = TempFile("secret text");
            var result = Run($"<!DOCTYPE r [<!ENTITY e SYSTEM '{new Uri(secret)}'>]><r>a&e;</r>", "-q", "//r");
            // The external entity must expand to nothing, so only "a" appears.
            Assert.Equal((0, "a\n"), (result.Code, result.Out));
        }
    }
}
