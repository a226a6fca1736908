// Stand-in for the app's WASAPI component: microphone from the PCM file PHONE_MICROPHONE, silent speaker.
using System;
using System.Diagnostics;
using System.IO;

namespace WasapiAudioComp
{
    public sealed class WasapiAudio : IDisposable
    {
        // 44,100 Hz, 16-bit, stereo.
        private const int BytesPerSecond = 176400;
        private const int FrameSize = 4;

        private readonly Stopwatch _captureClock = new Stopwatch();
        private long _captured;
        private Stream _microphone;

        private readonly Stopwatch _renderClock = new Stopwatch();
        private long _rendered;
        private byte[] _audio = new byte[0];
        private long _position;
        private bool _rendering;

        public void StartAudioCapture()
        {
            if (_microphone == null)
            {
                string path = Environment.GetEnvironmentVariable("PHONE_MICROPHONE");
                _microphone = string.IsNullOrEmpty(path) ? Stream.Null : File.OpenRead(path);
            }
            _captured = 0;
            _captureClock.Restart();
        }

        public int ReadBytes(out byte[] bytes)
        {
            int count = _captureClock.IsRunning ? (int)(ClockBytes(_captureClock) - _captured) : 0;
            bytes = new byte[count];
            // The microphone file is read on from where the last read ended; past its end is silence.
            if (count > 0)
                _microphone.ReadAtLeast(bytes, count, false);
            _captured += count;
            return count;
        }

        public void StopAudioCapture()
        {
            _captureClock.Reset();
        }

        public void SetAudioBytes(byte[] bytes)
        {
            _audio = bytes ?? new byte[0];
            _position = 0;
        }

        public void StartAudioRender()
        {
            if (_rendering)
                return;
            _rendering = true;
            _rendered = 0;
            _renderClock.Restart();
        }

        // Moves on by the time played since the last update; false once stopped or at the end.
        public bool Update()
        {
            if (!_rendering)
                return false;
            long clock = ClockBytes(_renderClock);
            _position = Math.Min(_position + clock - _rendered, _audio.Length);
            _rendered = clock;
            if (_position >= _audio.Length)
            {
                StopAudioRender();
                return false;
            }
            return true;
        }

        public void StopAudioRender()
        {
            _rendering = false;
            _renderClock.Reset();
        }

        public void SetToBeginning()
        {
            _position = 0;
        }

        public void GoToSecond(int s)
        {
            MoveTo((long)s * BytesPerSecond);
        }

        public void SkipFiveSecs()
        {
            MoveTo(_position + 5L * BytesPerSecond);
        }

        public void BackFiveSecs()
        {
            MoveTo(_position - 5L * BytesPerSecond);
        }

        public void Dispose()
        {
            StopAudioCapture();
            StopAudioRender();
            if (_microphone != null)
                _microphone.Dispose();
            _microphone = null;
        }

        private void MoveTo(long position)
        {
            _position = Math.Max(0, Math.Min(position, _audio.Length));
        }

        // Whole frames of audio in the time a clock has run.
        private static long ClockBytes(Stopwatch clock)
        {
            long ticks = clock.ElapsedTicks;
            long f = Stopwatch.Frequency;
            long bytes = ticks / f * BytesPerSecond + ticks % f * BytesPerSecond / f;
            return bytes - bytes % FrameSize;
        }
    }
}
