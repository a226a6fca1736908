/*
 * Contract for a disposable player that loads three sound effects and plays each one on demand.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System;

namespace SubdivisionMetronome.Managers
{
    public interface ISoundPlayer : IDisposable
    {
        void LoadSoundEffects();

        void PlayCowbell();

        void PlayAccent();

        void PlayHelper();
    }
}
