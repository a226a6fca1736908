/*
 * Loads three WAV effects from the app package and plays them on request, implementing
 * ISoundPlayer. LoadSoundEffects must run before any Play method or Dispose, because those methods
 * use the fields it fills. Every method calls FrameworkDispatcher.Update, which XNA audio needs
 * when no game loop is running.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System;
using System.IO;

namespace SubdivisionMetronome.Managers
{
    /// <summary>
    /// Part of application for playing, loading and deleting all sounds.
    /// Implemented via IDisposable.
    /// </summary>
    public class XNASoundManager : ISoundPlayer
    {
        private SoundEffect cowbell;
        private SoundEffect helper;
        private SoundEffect accent;

        public void LoadSoundEffects()
        {
            // Each stream is closed by its using block once SoundEffect.FromStream has built the
            // effect.
            using (Stream cowbellStream = TitleContainer.OpenStream("Assets\\Sounds\\cowbell.wav"))
                cowbell = SoundEffect.FromStream(cowbellStream);
            using (Stream accentStream = TitleContainer.OpenStream("Assets\\Sounds\\accent.wav"))
                accent = SoundEffect.FromStream(accentStream);
            using (Stream helpStream = TitleContainer.OpenStream("Assets\\Sounds\\helper.wav"))
                helper = SoundEffect.FromStream(helpStream);

            FrameworkDispatcher.Update();
        }

        #region sound players region

        public void PlayCowbell()
        {
            FrameworkDispatcher.Update();
            cowbell.Play();
        }

        public void PlayAccent()
        {
            FrameworkDispatcher.Update();
            accent.Play();
        }

        public void PlayHelper()
        {
            FrameworkDispatcher.Update();
            helper.Play();
        }

        #endregion
        public void Dispose()
        {
            // The IsDisposed checks stop a second Dispose call from disposing an effect again.
            if (!cowbell.IsDisposed)
                cowbell.Dispose();
            if (!accent.IsDisposed)
                accent.Dispose();
            if (!helper.IsDisposed)
                helper.Dispose();

            FrameworkDispatcher.Update();
        }
    }
}
