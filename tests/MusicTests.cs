/*
 * Tests of the music: phase volumes, the fade to the next battle clip, and the fade out on the
 * way to the main menu.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Brisatix.BRAREVIO.Audio;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MusicTests
    {
        /// <summary>
        /// The music's clip, volume and playing time on the screen, or nothing when it is silent.
        /// </summary>
        private static (string Clip, float Volume, float Time) Music(Game game)
        {
            Match match = Regex.Match(game.Show(), @"\[Music\] (\w+) at volume ([\d.]+), ([\d.]+) s");
            return match.Success ? (match.Groups[1].Value, Parse(match.Groups[2].Value), Parse(match.Groups[3].Value)) : (null, 0, 0);
        }

        private static float Parse(string number) => float.Parse(number, CultureInfo.InvariantCulture);

        [Fact]
        public void PhasesPlayAtTheirVolumesAndTheMenuFadesTheMusicOut()
        {
            Game game = Game.OneOnOne(1);
            game.Run("wait 2.5");
            Assert.Equal(0.4f, Music(game).Volume);

            game.Run("click StartFightButton", "wait 1.5");
            Assert.Equal(0.8f, Music(game).Volume);

            game.WaitFor("RoundEndResult");
            game.Run("wait 1.5");
            Assert.Equal(0.4f, Music(game).Volume);

            game.Run("click PauseMenuButton", "click MainMenuButton", "wait 1.5");
            Assert.InRange(Music(game).Volume, 0.1f, 0.3f);
            game.Run("wait 2");
            Assert.Equal(0, Music(game).Volume);

            // A new game brings the music back, at once with no fade time, and a battle clip still
            // follows the track's end.
            MusicAudioController.Instance.Set("_volumeFadeDuration", 0f);
            game.Run("click StartGameButton", "click EasyButton");
            Assert.Equal(0.4f, Music(game).Volume);
            game.Run("wait 90");
            Assert.NotNull(Music(game).Clip);
        }

        [Fact]
        public void ClipFadesOutNearItsEndAndAnotherBattleClipFollows()
        {
            Game game = new Game();
            game.Scene.BattleMusic[0] = AudioClip.Create("ShortA", 8 * 44100, 1, 44100, false);
            game.Scene.BattleMusic[1] = AudioClip.Create("ShortB", 8 * 44100, 1, 44100, false);
            game.Start();
            game.Play("EasyButton", 0);

            game.Run("wait 4.9");
            Assert.Equal(0.4f, Music(game).Volume, 0.01f);
            game.Run("wait 1.5");
            Assert.InRange(Music(game).Volume, 0.15f, 0.3f);

            // A battle starting during the fade-out does not stop the next clip.
            game.Run("click StartFightButton", "wait 4.5");
            (string clip, float volume, float time) = Music(game);
            Assert.StartsWith("Short", clip);
            Assert.InRange(time, 0.1f, 1f);
            Assert.InRange(volume, 0.01f, 0.2f);
        }
    }
}
