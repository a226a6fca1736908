using System;
using System.IO;
using PhoneStubs;
using SubdivisionMetronome;
using Windows.ApplicationModel.Store;
using Xunit;

// The app's singletons make the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SubdivisionMetronome.Tests
{
    // Drives the app through the phone console, as the start command does, on a storage folder
    // of its own.
    internal sealed class Phone : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        private PhoneConsole _console;

        public Phone()
        {
            Storage = Path.Combine(Path.GetTempPath(), "metronome-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PHONE_STORAGE", Storage);
            Environment.SetEnvironmentVariable("PHONE_MICROPHONE", null);
            CurrentApp.ResetForTest();
            Start();
        }

        public string Storage { get; private set; }

        public bool IsClosed
        {
            get { return _console.IsClosed; }
        }

        public void Start()
        {
            _console = new PhoneConsole(_output);
            _console.Start(() => new App(), "/MainPage.xaml");
        }

        // Runs the commands and answers what they printed.
        public string Run(params string[] commands)
        {
            var mark = _output.ToString().Length;
            foreach (var command in commands)
                _console.Execute(command);
            var printed = _output.ToString().Substring(mark);
            Assert.DoesNotContain("unhandled exception", printed);
            return printed;
        }

        public string Show()
        {
            return Run("show");
        }

        public void Restart()
        {
            Run("quit");
            Start();
        }

        public void Dispose()
        {
            if (!_console.IsClosed)
                _console.Execute("quit");
            Directory.Delete(Storage, true);
        }
    }
}
