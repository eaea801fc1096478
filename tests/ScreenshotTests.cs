using System.Drawing;
using System.Windows.Forms;
using ScreenTaker;
using Xunit;

namespace Tests {
    public class ScreenshotTests {
        [Fact]
        public void TakeScreenshotGivesOneBitmapPerScreenOfThatScreensSize() {
            Screen[] screens = Screen.AllScreens;
            var bitmaps = Screenshot.TakeScreenshot();

            Assert.Equal(screens.Length, bitmaps.Count);
            for (int i = 0; i < screens.Length; i++) {
                Assert.Equal(screens[i].Bounds.Size, bitmaps[i].Size);
            }
        }
    }
}
