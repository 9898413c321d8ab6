/*
 * Gives each test a new folder under the temp path, named by a GUID without dashes.
 */
using System;
using System.IO;

namespace EvdeVel.Tests
{
    internal static class TestFolder
    {
        public static string Create()
        {
            string folder = Path.Combine(Path.GetTempPath(), "evdevel-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
