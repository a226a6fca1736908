/*
 * Fills the about page's two text blocks: one with the description from the app's resources, the
 * other with a version label followed by the running assembly's version.
 */
using System.Reflection;
using Microsoft.Phone.Controls;
using SubdivisionMetronome.Resources;

namespace SubdivisionMetronome
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();

            TbAboutDescription.Text = AppResources.AboutDescription;
            TbAboutVersion.Text = AppResources.AboutVersion + " " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
