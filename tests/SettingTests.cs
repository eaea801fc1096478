using System;
using System.IO;
using TestPribeTec.Settings;
using Xunit;

namespace Tests {
    public class SettingTests {
        [Fact]
        public void CheckNumberOfSettingsRestoresTheDefaultsOnlyWhenAKeyIsMissing() {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PribeTec.cz");
            string file = Path.Combine(folder, "settings.conf");
            bool folderExisted = Directory.Exists(folder);
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            Directory.CreateDirectory(folder);
            try {
                File.WriteAllText(file, "# komentar\nSetDefaultCrop:1\n");
                new Setting().CheckNumberOfSettings();
                Assert.Equal(File.ReadAllText("Settings/default_settings.conf"), File.ReadAllText(file));

                File.WriteAllText(file, "SetDefaultCrop:1\nOpenInBrowser:1\n");
                new Setting().CheckNumberOfSettings();
                Assert.Equal("SetDefaultCrop:1\nOpenInBrowser:1\n", File.ReadAllText(file));
            } finally {
                if (saved != null) {
                    File.WriteAllText(file, saved);
                } else if (folderExisted) {
                    File.Delete(file);
                } else {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
