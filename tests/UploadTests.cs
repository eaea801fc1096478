using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using HttpAndFileHandler;
using Newtonsoft.Json;
using TestPribeTec.JsonEntity;
using Xunit;

namespace Tests {
    public class UploadTests {
        [Fact]
        public async Task CreatePostRequestUploadsThePngThatTheLinkThenServes() {
            string screenshotUrl = ConfigurationManager.AppSettings["ScreenshotUrl"];
            Process server = Process.Start(new ProcessStartInfo(Path.GetFullPath("UploadServer.exe"), screenshotUrl) {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            try {
                server.StandardOutput.ReadLine();
                Bitmap bitmap = new Bitmap(40, 30);
                bitmap.SetPixel(3, 4, Color.Red);
                byte[] png;
                using (MemoryStream stream = new MemoryStream()) {
                    bitmap.Save(stream, ImageFormat.Png);
                    png = stream.ToArray();
                }
                // The program awaits the upload on a thread that runs a message loop. This one has
                // none, so the NotifyIcon must not install WinForms' context, to which WebClient
                // would post its progress and its completion.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                NotifyIcon tray = new NotifyIcon();

                string json = await new HttpManipulation().CreatePostRequest(bitmap, tray);
                JsonResponse response = JsonConvert.DeserializeObject<JsonResponse>(json);

                Assert.Equal(1, response.State);
                Assert.Equal(png, new WebClient().DownloadData(screenshotUrl + response.Link));
                Assert.NotNull(tray.Icon);
            } finally {
                server.Kill();
            }
        }
    }
}
