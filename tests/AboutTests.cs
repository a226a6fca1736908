/*
 * Opens the About page from the app bar's menu, checks its description and version text on the
 * printed screen, then checks that back returns to the main page.
 */
using Xunit;

namespace SubdivisionMetronome.Tests
{
    public class AboutTests
    {
        [Fact]
        public void TheAppBarOpensTheAboutPage()
        {
            using (var phone = new Phone())
            {
                var about = phone.Run("menu about", "show");
                Assert.Contains("page: About", about);
                Assert.Contains("TbAboutDescription [TextBlock] \"A metronome with subdivisions", about);
                Assert.Contains("TbAboutVersion [TextBlock] \"Version: 1.0.0.0\"", about);
                Assert.Contains("page: MainPage", phone.Run("back", "show"));
            }
        }
    }
}
