/*
 * Drives the metronome's main page through a scripted phone and checks how stored presets are
 * added, sorted, applied, renamed and deleted. Each test opens a fresh Phone in a using block and
 * feeds it command strings through Run. It then asserts on the text that Run returns, in which
 * "show" prints the controls and the items of each list. Restart between steps checks that a
 * change reached storage, not just the list on screen.
 */
using Xunit;

namespace SubdivisionMetronome.Tests
{
    public class PresetTests
    {
        [Fact]
        public void PlusSavesTheCurrentTempoAsUnnamedWithTheHint()
        {
            using (var phone = new Phone())
            {
                // Saving a preset brings up the hints box, and each list entry prints as name,
                // bar, tempo.
                var printed = phone.Run("type TbTempo 90", "tap BtnAddSettings", "show");
                Assert.Contains("message box: [Hints]", printed);
                Assert.Contains("LbStoredSettings [ListBox] 1 items\n    [0] Unnamed | 90\n", printed);
                // Once one preset exists, the placeholder text block is gone from the printed
                // screen.
                Assert.DoesNotContain("TbNoSettingsYet", printed);
            }
        }

        [Fact]
        public void PlusClampsTheSavedTempoToTheBounds()
        {
            using (var phone = new Phone())
            {
                // 401 is one above the upper bound, so the text box is set back to 400 along with
                // the saved preset.
                Assert.Contains("TbTempo [TextBox] \"400\"", phone.Run("type TbTempo 401", "tap BtnAddSettings", "show"));
                var screen = phone.Run("type TbTempo 19", "tap BtnAddSettings", "show");
                Assert.Contains("TbTempo [TextBox] \"20\"", screen);
                // Presets with the same name are listed faster first, so 400 sits above 20 even
                // though it was saved first.
                Assert.Contains("[0] Unnamed | 400\n    [1] Unnamed | 20\n", screen);
            }
        }

        [Fact]
        public void TheListIsSortedByNameThenTheFasterTempoFirst()
        {
            using (var phone = new Phone())
            {
                // Trace: 60 and 200 list as [200, 60], so index 0 (200) becomes Zulu. Adding 90
                // and 30 gives Unnamed 90, Unnamed 60, Unnamed 30, Zulu 200, so index 2 is the 30
                // preset, which becomes Alpha.
                phone.Run("type TbTempo 60", "tap BtnAddSettings", "type TbTempo 200", "tap BtnAddSettings",
                          "hold LbStoredSettings 0 rename", "type TbRenameTag Zulu", "tap BtnPopupAccept",
                          "type TbTempo 90", "tap BtnAddSettings", "type TbTempo 30", "tap BtnAddSettings",
                          "hold LbStoredSettings 2 rename", "type TbRenameTag Alpha", "tap BtnPopupAccept");
                Assert.Contains("[0] Alpha | 30\n    [1] Unnamed | 90\n    [2] Unnamed | 60\n    [3] Zulu | 200\n", phone.Show());
            }
        }

        [Fact]
        public void TappingAPresetAppliesItAgainAndAgain()
        {
            using (var phone = new Phone())
            {
                // Beats index 1 reads back as "3" and helper-notes index 2 as "Triplets", as the
                // assertions below show.
                phone.Run("type TbTempo 90", "pick LpBeats 1", "pick LpHelperNotes 2", "tap BtnAddSettings");
                // The settings are changed before each tap, so the second pass shows that tapping
                // the same entry applies it again.
                for (int i = 0; i < 2; i++)
                {
                    var screen = phone.Run("type TbTempo 150", "pick LpBeats 6", "pick LpHelperNotes 0", "tap LbStoredSettings 0", "show");
                    Assert.Contains("TbTempo [TextBox] \"90\"", screen);
                    Assert.Contains("LpBeats [ListPicker] \"3\"", screen);
                    Assert.Contains("LpHelperNotes [ListPicker] \"Triplets\"", screen);
                }
            }
        }

        [Fact]
        public void RenamingAPresetIsKeptAcrossARestart()
        {
            using (var phone = new Phone())
            {
                phone.Run("type TbTempo 90", "tap BtnAddSettings", "type TbTempo 60", "tap BtnAddSettings");
                // The 90 preset sorts first, so index 1 is the 60 preset; once it is renamed Slow
                // it moves to the top.
                Assert.Contains("PopupRename [Popup] open", phone.Run("hold LbStoredSettings 1 rename", "show"));
                phone.Run("type TbRenameTag Slow", "tap BtnPopupAccept");
                phone.Restart();
                var screen = phone.Show();
                Assert.Contains("[0] Slow | 60\n    [1] Unnamed | 90\n", screen);
                Assert.DoesNotContain("PopupRename", screen);
            }
        }

        [Fact]
        public void AnEmptyNameWarnsAndCancelClosesBothRenamingNothing()
        {
            using (var phone = new Phone())
            {
                // No tempo is typed, so the preset holds the 120 that the last assertion reads
                // back.
                phone.Run("tap BtnAddSettings");
                // "type" with no text leaves the name empty, and accepting that brings a warning
                // box.
                var printed = phone.Run("hold LbStoredSettings 0 rename", "type TbRenameTag", "tap BtnPopupAccept", "show");
                Assert.Contains("message box: [Warning]", printed);
                // The check below covers both outputs, so the popup must be closed after the
                // warning as well as after cancel.
                printed += phone.Run("hold LbStoredSettings 0 rename", "type TbRenameTag Fast", "tap BtnPopupCancel", "show");
                Assert.DoesNotContain("PopupRename", printed);
                phone.Restart();
                Assert.Contains("[0] Unnamed | 120\n", phone.Show());
            }
        }

        [Fact]
        public void DeletingPresetsRemovesThemForGood()
        {
            using (var phone = new Phone())
            {
                // Index 0 is the 90 preset, which sorts first, so only 60 is left.
                phone.Run("type TbTempo 90", "tap BtnAddSettings", "type TbTempo 60", "tap BtnAddSettings",
                          "hold LbStoredSettings 0 delete");
                phone.Restart();
                Assert.Contains("LbStoredSettings [ListBox] 1 items\n    [0] Unnamed | 60\n", phone.Show());
                var screen = phone.Run("hold LbStoredSettings 0 delete", "show");
                // With the last preset deleted, the list leaves the printed screen and the
                // placeholder returns.
                Assert.Contains("TbNoSettingsYet", screen);
                Assert.DoesNotContain("LbStoredSettings", screen);
            }
        }
    }
}
