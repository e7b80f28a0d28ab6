using System.Globalization;
using Daldevel.RemoteDesktopManager.Properties;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The string resources come out of the embedded .resources through their typed classes.
    /// </summary>
    public class ResourceTests
    {
        [Fact]
        public void EachSetReadsItsText()
        {
            Assert.Equal("Cancel", UIResources.butCancel);
            Assert.Equal("Loading connections", MsgResources.LoadingConnections);
            Assert.Equal("X Window", BusinessResources.ConnectionType_XWindow);
        }

        [Fact]
        public void CultureSetAsTheClientDoesStillReadsTheText()
        {
            var culture = UIResources.Culture;
            try
            {
                UIResources.Culture = CultureInfo.GetCultureInfo("fr-CA");
                Assert.Equal("Cancel", UIResources.butCancel);
            }
            finally
            {
                UIResources.Culture = culture;
            }
        }

        [Fact]
        public void LineBreakTextsHoldLineBreaks()
        {
            foreach (System.Collections.DictionaryEntry text in MsgResources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true))
                Assert.DoesNotContain(" cr lf", (string)text.Value);
        }

        [Fact]
        public void PlaceholderIsFormattedAsItsCallerDoes()
        {
            // As FileExistsWindow shows it.
            var text = string.Format(MsgResources.TheFileXAlreadyExistsInTheDestinationFolderWhatWillYouDoWithIt, "notes.txt");

            Assert.Equal("The file notes.txt already exists in the destination folder what will you do with it", text);
        }
    }
}
