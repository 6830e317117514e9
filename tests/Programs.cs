using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BizTalkTrackingOptions.Tests
{
    /// <summary>
    /// Starts the built programs as a user does, each in a temporary folder of the test's own.
    /// </summary>
    static class Programs
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tracking-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Writes a group file in the stand-in's format from its application elements.</summary>
        public static void WriteGroup(string path, string applications)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<group>" + applications + "</group>");
        }

        /// <summary>Runs BTSGetTrackingOptions or BTSSetTrackingOptions and returns what it printed.</summary>
        public static string Run(string program, string folder, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>The tracking attribute of the group file's element with that name or full name.</summary>
        public static string GroupTracking(string groupFile, string name)
        {
            return (string)XDocument.Load(groupFile).Descendants()
                .Single(e => (string)e.Attribute("name") == name || (string)e.Attribute("fullName") == name)
                .Attribute("tracking");
        }
    }
}
