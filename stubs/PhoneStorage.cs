// Stand-in for the phone's storage folder: PHONE_STORAGE names it (default "phone-storage" in
// the current folder); IsolatedStore/ and Videos/ lie inside it.
using System;
using System.IO;

namespace PhoneStubs
{
    internal static class PhoneStorage
    {
        public static string Root
        {
            get { return Path.GetFullPath(Environment.GetEnvironmentVariable("PHONE_STORAGE") ?? "phone-storage"); }
        }

        public static string IsolatedStore
        {
            get { return Directory.CreateDirectory(Path.Combine(Root, "IsolatedStore")).FullName; }
        }

        public static string Videos
        {
            get { return Directory.CreateDirectory(Path.Combine(Root, "Videos")).FullName; }
        }
    }
}
