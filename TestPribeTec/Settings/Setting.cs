using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace TestPribeTec.Settings {
    /// <summary>
    /// objekt pro reprezentace nastavení aplikace..
    /// </summary>
    public class Setting {
        /// <summary>
        /// the default settings file, in the application folder whatever the working directory..
        /// </summary>
        public static readonly string DefaultSettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings/default_settings.conf");

        /// <summary>
        /// určuje, zda se upravuje default_crop
        /// </summary>
        public bool SetDefaultCrop { get; set; }

        /// <summary>
        /// určuje, zda se po nahrání otevře screenshot v prohlížeči..
        /// </summary>
        public bool OpenInBrowser { get; set; }
        
        /// <summary>
        /// čte nastavení z .conf souboru..
        /// </summary>
        public static Setting ReadSettingsFromConfig() {
            // Only properties are read, and every public property of Setting is treated as a bool
            // stored as 0 or 1. Adding a non-bool property breaks both reading and writing.
            Setting settings = new Setting();
            // Holds key to integer value from the file. A key that appears twice makes Add throw,
            // and the catch below reports it after the dictionary is already partly filled.
            Dictionary<string, int> diction = new Dictionary<string, int>();
            try {
                // načtení cesty do složky "Personal"..
                string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // pokud nastavení jsou v documents složce, tak slož.Personal + "\filename"..
                string documentsPath = personalFolder + "\\PribeTec.cz\\settings.conf";

                // On a missing file or a bad line the exception is only shown in a message box,
                // and execution continues with whatever was parsed so far. Keys not read stay 0.
                using (StreamReader sr = new StreamReader(new FileStream(documentsPath, FileMode.Open, FileAccess.Read))) {
                    string line;

                    while ((line = sr.ReadLine()) != null) {
                        // # == komentář, jinak split podle ':' - klíč, hodnota (bool, int, string??)..
                        if (!line.StartsWith("#") && !String.IsNullOrWhiteSpace(line)) {
                            // Splits on every ':'. Only parts 0 and 1 are used, so "Key:1:x" reads
                            // as 1. A line with no ':' throws IndexOutOfRange, and a non-numeric
                            // value throws FormatException.
                            string[] splittedLine = line.Split(':');
                            diction.Add(splittedLine[0], Int32.Parse(splittedLine[1]));
                        }
                    }
                }
            } catch (Exception e) {
                MessageBox.Show("[!] ReadSettingsFromConfig exception"
                    + Environment.NewLine + e.Message
                    + Environment.NewLine + e.Data
                    + Environment.NewLine + e.Source);
            }

            // ziskat všechny property objektu Setting a dát je do listu
            IList<PropertyInfo> props = new List<PropertyInfo>(typeof(Setting).GetProperties());
            // pro nastavení každé unikátní property v objektu Setting..
            foreach (PropertyInfo prop in props) {
                // nastavit hodnotu daného prvku v objektu "Setting"..
                int value;
                diction.TryGetValue(prop.Name, out value);
                settings.GetType()
                    .GetProperty(prop.Name)
                    .SetValue(settings, Convert.ToBoolean(value));
            }
            return settings;
        }

        /// <summary>
        /// zapisuje nové nastavení aplikace do config souboru..
        /// </summary>
        public static void WriteSettingToConfig(Setting setting) {
            /* object jako bool => nasazení hodnoty "bool"
             * object jako non bool => udělat si string: $name:$value */
            string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The path must match the one used by ReadSettingsFromConfig and
            // CheckNumberOfSettings.
            string documentsPath = personalFolder + "\\PribeTec.cz\\settings.conf";
            try {
                // FileMode.Create truncates the file, so the whole file is rewritten. Comment
                // lines starting with "#" are not preserved.
                using (StreamWriter sr = new StreamWriter(new FileStream(documentsPath, FileMode.Create, FileAccess.Write))) {
                    foreach (PropertyInfo prop in setting.GetType().GetProperties()) {
                        // Writes "Name:1" or "Name:0", the format ReadSettingsFromConfig parses
                        // with Int32.Parse.
                        if ((bool)prop.GetValue(setting)) {
                            sr.WriteLine(prop.Name + ":1");
                        } else if (!(bool)prop.GetValue(setting)) { 
                            sr.WriteLine(prop.Name + ":0"); 
                        } else { 
                            sr.WriteLine(prop.Name + ":" + prop.GetValue(setting)); 
                        }
                    }
                }
            } catch (Exception e) {
                MessageBox.Show("[!] WriteSettingsToConfig exception"
                    + Environment.NewLine + e.Message
                    + Environment.NewLine + e.Data
                    + Environment.NewLine + e.Source);
            }
        }

        
        /// <summary>
        /// Restores the default file when the count of non-comment keys differs from the count of
        /// Setting properties. It compares counts only, so a renamed key with the same count
        /// passes.
        /// </summary>
        public void CheckNumberOfSettings() {
            // control for missing settings..
            IList<PropertyInfo> props = new List<PropertyInfo>(typeof(Setting).GetProperties());
            // dostat všechny settingy z configu
            List<string> confLines = new List<string>();

            string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // pokud nastavení jsou v documents složce, tak slož.Personal + "\filename"..
            string documentsPath = personalFolder + "\\PribeTec.cz\\settings.conf";

            // Exceptions are not caught here. A missing or unreadable file propagates to the
            // caller, which is Main.
            using (StreamReader sr = new StreamReader(new FileStream(documentsPath, FileMode.Open, FileAccess.Read))) {
                string line;

                while ((line = sr.ReadLine()) != null) {
                    // # == komentář, jinak split podle ':' - klíč, hodnota (bool, int, string??)..
                    if (!line.StartsWith("#") && !String.IsNullOrWhiteSpace(line)) {
                        string[] splittedLine = line.Split(':');
                        confLines.Add(splittedLine[0]);
                    }
                }
            }
            if (props.Count != confLines.Count) { File.Copy(DefaultSettingsPath, documentsPath, true); }
        }
    }
}
