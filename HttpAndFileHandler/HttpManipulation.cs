namespace HttpAndFileHandler
{
    using System;
    using System.Configuration;
    using System.Net;
    using System.Text;
    using System.Drawing;
    using System.Threading.Tasks;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Forms;
    using HttpAndFileHandler.Properties;

    public class HttpManipulation
    {
        public async Task<string> CreatePostRequest(
            Image image,
            NotifyIcon tray)
        {
            WebClient wc = new WebClient();
            Uri uri = new Uri(ConfigurationManager.AppSettings["UploadUrl"]);
            wc.Headers.Add("User-Agent", "PribeTec Desktop App v.1.0.0.8");

            byte[] data = ImageToByteArray(image);
            wc.UploadProgressChanged += new UploadProgressChangedEventHandler((o, args) => this.UpdateFileUploadProgress(o, args, tray));
            wc.UploadDataCompleted += new UploadDataCompletedEventHandler((o, args) => this.UploadDataComplete(o, args, tray));


            byte[] responseBytes = await wc.UploadDataTaskAsync(uri, "POST", data);

            return Encoding.UTF8.GetString(responseBytes);
        }

        private void UploadDataComplete(object sender, UploadDataCompletedEventArgs e, NotifyIcon tray)
        {
        }

        private void UpdateFileUploadProgress(object sender, UploadProgressChangedEventArgs e, NotifyIcon tray)
        {


            double percentage = Math.Floor((double)e.BytesSent / e.TotalBytesToSend * 100);
            SetProgressTrayIcon(Convert.ToInt32(percentage), tray);
        }

        public void SetProgressTrayIcon(
            int percentage,
            NotifyIcon tray)
        {
          if (percentage < 10)
            {
                tray.Icon = Resources.check_mark_progress_0;

                return;
            }

            if (percentage < 20)
            {
                tray.Icon = Resources.check_mark_progress_10;

                return;
            }


            if (percentage < 30)
            {
                tray.Icon = Resources.check_mark_progress_20;

                return;
            }

            if (percentage < 40)
            {
                tray.Icon = Resources.check_mark_progress_30;

                return;
            }

            if (percentage < 50)
            {
                tray.Icon = Resources.check_mark_progress_40;

                return;
            }

            if (percentage < 60)
            {
                tray.Icon = Resources.check_mark_progress_50;

                return;
            }

            if (percentage < 70)
            {
                tray.Icon = Resources.check_mark_progress_60;

                return;
            }

            if (percentage < 80)
            {
                tray.Icon = Resources.check_mark_progress_70;

                return;
            }

            if (percentage < 90)
            {
                tray.Icon = Resources.check_mark_progress_80;

                return;
            }

            if (percentage < 100)
            {
                tray.Icon = Resources.check_mark_progress_90;

                return;
            }
        }

        private static byte[] ImageToByteArray(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

    }
}
