using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Newtonsoft.Json;
using ScreenTaker;
using HttpAndFileHandler;
using HttpAndFileHandler.Properties;
using TestPribeTec.JsonEntity;
using TestPribeTec.Properties;
using TestPribeTec.Resources.Localization;
using TestPribeTec.Settings;
using TestPribeTec.WPFUserControl;
using WinApiFunctions;
using Clipboard = System.Windows.Clipboard;
using Tray = System.Windows.Forms.NotifyIcon;
using TrayContextMenu = System.Windows.Forms.ContextMenu;
using Window = System.Windows.Window;
using Timer = System.Timers.Timer;

namespace TestPribeTec
{
    class Program
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        /// <summary>
        /// The delegate is held in a static field so it is not garbage-collected while native code
        /// still calls it through the hook.
        /// </summary>
        private static WinAPI.LowLevelKeyboardProc _proc = HookCallback;
        private static bool activeHttpDebug = true;
        private static IntPtr _hookID = IntPtr.Zero;
        private static Tray tray;
        private static TrayContextMenu menu;
        private static Screenshot screenshot;
        private static Timer changeBackIcon = new Timer();
        private static bool croppingWindowIsOpen = false;
        private static bool isProcessing = false;
        /// <summary>
        /// Setting class, deserializuje se z .conf souboru tady
        /// </summary>
        private static Setting setting;
        private static Window window;
        private static Window firstMonitorWindow;
        private static Window secondMonitorWindow;
        private static List<BitmapSource> srcBitmap;

        [STAThread]
        public static void Main()
        {
            // PRVNI SPOUSTENI (pokud user nema "Documents/PribeTec.cz/settings.conf")
            // vytvor slozku PribeTec.cz v "Personal path" a vytvor settings.conf FILE..
            CheckDocumentsForConfigFile();
            // pridat do statupu..
            AddApplicationToStartup();
            // CheckNumberOfSettings restores the default file when a key is missing, before
            // ReadSettingsFromConfig reads it.
            setting = new Setting();
            // zkontrolovat, zda neni chyba v nastaveni..
            setting.CheckNumberOfSettings();
            setting = Setting.ReadSettingsFromConfig();
            screenshot = new Screenshot();
            tray = new Tray();
            menu = new TrayContextMenu();

            tray.Icon = Properties.Resources.icon;
            tray.Visible = true;
            tray.BalloonTipTitle = Strings.StartupBaloonTitle;
            tray.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            tray.BalloonTipText = Strings.ApplicationStartHelp;
            tray.ShowBalloonTip(5000);
            menu.MenuItems.Add(Strings.TraySettings, OnSettings);
            menu.MenuItems.Add(Strings.TrayHelp, OnHelp);
            menu.MenuItems.Add("-");
            menu.MenuItems.Add(Strings.TrayExit, OnExit);
            tray.ContextMenu = menu;

            _hookID = SetHook(_proc);

            // The message loop must run on this STA thread for the low-level hook to be called.
            // The hook is removed only after the loop ends.
            System.Windows.Forms.Application.Run();
            WinAPI.UnhookWindowsHookEx(_hookID);
        }

        private static void OnSettings(object sender, EventArgs eventArgs) {
            var settingsWindow = new Window {
                Content = new SettingsWindow(setting),
                Title = Strings.SettingsWpfTitle,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow
            };
            settingsWindow.Focus();
            settingsWindow.ShowDialog();
        }

        private static void OnHelp(object sender, EventArgs eventArgs) {
            tray.BalloonTipText = Strings.ApplicationStartHelp;
            tray.BalloonTipTitle = Strings.StartupBaloonTitle;
            tray.ShowBalloonTip(5000);
        }

        private static void OnExit(object sender, EventArgs eventArgs) {
            tray.Dispose();
            System.Environment.Exit(0);
        }

        #region cross-cutting concerns (close tray bug, hook algorithm)
        
        /// <summary>
        /// Nastaveni hooku..
        /// </summary>
        private static IntPtr SetHook(WinAPI.LowLevelKeyboardProc proc)
        {
            using (Process curProcess = Process.GetCurrentProcess())
            using (ProcessModule curModule = curProcess.MainModule)
            {
                return WinAPI.SetWindowsHookEx(WH_KEYBOARD_LL, proc,
                             WinAPI.GetModuleHandle(curModule.ModuleName), 0);
            }
        }

        /// <summary>
        /// Vlastni implementce zachytavani stisknute klavesy a nasledujici akce..
        /// </summary>
        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Negative nCode values must be passed straight to CallNextHookEx. Only key-down
            // messages trigger actions.
            if (nCode >= 0 && wParam == (IntPtr)WM_KEYDOWN)
            {
                // The first field of the KBDLLHOOKSTRUCT that lParam points to is the virtual-key
                // code.
                int vkCode = Marshal.ReadInt32(lParam);

                // CTRL + PrintScreen
                if (vkCode == (int)System.Windows.Forms.Keys.PrintScreen && System.Windows.Forms.Keys.Control == System.Windows.Forms.Control.ModifierKeys)
                {
                    // Returning nonzero swallows the key press instead of passing it to the next
                    // hook.
                    if (isProcessing) { return (IntPtr)1; } // "fejk" pro odchyceni aby nedochazelo k chybe..
                    // dalsi klavesy jsou neaktivni, dokud se neukonci tato akce..
                    isProcessing = true;

                    // pokud je zapnuta default crop policy, tak se po odchyceni
                    // nevykresluje okno, ale je prnt scr fullscreenu
                    // jinak se otevře okno a po výběru místa uživatelem se výřez nahraje a odkaz nasetuje do schránky
                    if (setting.SetDefaultCrop) {
                        MakeFulscreenShotAndGetImageLink();
                    } else {
                        // po stisknutí ESC se crop okna zavřou..
                        croppingWindowIsOpen = true;
                        OpenCroppingWindow();
                    }
                    // The flag stays set until Escape closes the cropping windows or GetImageLink
                    // ends.

                    // necht se stisk "nestane"..
                    return (IntPtr)1;

                } else if (vkCode == (int)System.Windows.Forms.Keys.Escape && croppingWindowIsOpen)
                { CloseAllCroppingWindows(); isProcessing = false; } 
                else if (vkCode == (int)System.Windows.Forms.Keys.PrintScreen && isProcessing)
                { return (IntPtr)1; } 

                // This runs for every key-down that reaches this point, including Escape, and
                // trims the working set and forces a collection.
                MinimizeFootprint();
                GC.Collect();
            }
            // Keys that are not consumed are passed on so other hooks and applications still
            // receive them.
            return WinAPI.CallNextHookEx(_hookID, nCode, wParam, lParam);
        }
        
        private static void MinimizeFootprint() {
            WinAPI.EmptyWorkingSet(Process.GetCurrentProcess().Handle);
        }
        #endregion

        #region GetImageLink & CroppingWindow
       
        /// <summary>
        /// Funkce pro otevření cropping okna..
        /// </summary>
        public static void OpenCroppingWindow() {
            // vytvoření BitmapSource a jeho nastavení do Cropperu..
            srcBitmap = new List<BitmapSource>();

            var screenShotBitmap = Screenshot.TakeScreenshot();
            foreach (Bitmap bitmap in screenShotBitmap) {
                srcBitmap.Add(Screenshot.BitmapToBitmapSource(bitmap));
            }
            // Only one or two monitors are handled. A third monitor's bitmap gets no window.
            // Window i is placed at Screen.AllScreens[i], which assumes TakeScreenshot returns
            // bitmaps in the same order.
            if (srcBitmap.Count == 2) {
                firstMonitorWindow = new Window {
                    Content = new CropWindow(srcBitmap[0]),
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true
                };
                var firstScreen = System.Windows.Forms.Screen.AllScreens[0];
                var firstBounds = firstScreen.Bounds;
                // Bounds are in device pixels but are assigned as WPF units. The windows line up
                // with the screens only at 96 DPI.
                firstMonitorWindow.Top = firstBounds.Top;
                firstMonitorWindow.Left = firstBounds.Left;
                firstMonitorWindow.Width = firstScreen.Bounds.Width;
                firstMonitorWindow.Height = firstScreen.Bounds.Height;
                firstMonitorWindow.Topmost = true;
                firstMonitorWindow.Focus();
                firstMonitorWindow.Show();
            
            
                secondMonitorWindow = new Window {
                    Content = new CropWindow(srcBitmap[1]),
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true
                };
                var secondScreen = System.Windows.Forms.Screen.AllScreens[1];
                var secondBounds = secondScreen.Bounds;
                secondMonitorWindow.Top = secondBounds.Top;
                secondMonitorWindow.Left = secondBounds.Left;
                secondMonitorWindow.Width = secondScreen.Bounds.Width;
                secondMonitorWindow.Height = secondScreen.Bounds.Height;
                secondMonitorWindow.Topmost = true;
                secondMonitorWindow.Focus();
                secondMonitorWindow.Show();

            } else {
                firstMonitorWindow = new Window {
                    Content = new CropWindow(srcBitmap[0]),
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true
                };
                var firstScreen = System.Windows.Forms.Screen.AllScreens[0];
                var firstBounds = firstScreen.Bounds;
                firstMonitorWindow.Top = firstBounds.Top;
                firstMonitorWindow.Left = firstBounds.Left;
                firstMonitorWindow.Width = firstScreen.Bounds.Width;
                firstMonitorWindow.Height = firstScreen.Bounds.Height;
                firstMonitorWindow.Topmost = true;
                firstMonitorWindow.Focus();
                firstMonitorWindow.Show();
            }
        }

        /// <summary>
        /// utility metoda, která řídí akce po nastavení odkazu do schránky..
        /// </summary>
        /// <param name="link"></param>
        private static void SetClipboardResult(string link)
        {
            Clipboard.SetText(link);

            // v system tray..
            tray.Icon = HttpAndFileHandler.Properties.Resources.check_mark_progress_101;
            tray.BalloonTipText = Strings.TraySuccessUpload;
            tray.BalloonTipTitle = Strings.TraySuccessUploadTitle;
            tray.ShowBalloonTip(3000);
            
            // pokud ma user "nastaveno", tak se otevre prohl s obrazkem
            if (setting.OpenInBrowser) { 
                // Process.Start on a URL opens it in the default browser.
                Process.Start(link); 
            }

            // v jakékoliv situaci by se měl automaticky změnit icon na úvodní icon po určité době..
            changeBackIcon.Interval = 3000;
            changeBackIcon.Enabled = true;
            // Each upload adds a handler that restores the default icon, stops the timer and
            // removes itself.
            System.Timers.ElapsedEventHandler changeBack = null;
            changeBack = (s, args) => {
                if (tray.Icon != Properties.Resources.icon) {
                    tray.Icon = Properties.Resources.icon;
                    changeBackIcon.Enabled = false;
                }
                changeBackIcon.Elapsed -= changeBack;
            };
            changeBackIcon.Elapsed += changeBack;
        }

        /// <summary>
        /// Closed windows stay referenced. Close on a Window that is already closed does nothing.
        /// </summary>
        public static void CloseAllCroppingWindows() {
            croppingWindowIsOpen = false;
            if (secondMonitorWindow != null) {
                secondMonitorWindow.Close();
            }
            if (firstMonitorWindow != null) {
                firstMonitorWindow.Close();
            }
        }

        /// <summary>
        /// Only when http request success => write success to tray
        /// </summary>
        /// <param name="screen"></param>
        public static async Task<string> GetImageLink(System.Drawing.Image screen)
        {
            CloseAllCroppingWindows();
            try {
                if (activeHttpDebug) {
                    var manipulation = new HttpManipulation();
                    // vrací odpověď serveru (JSON)..
                    string json = await manipulation.CreatePostRequest(screen, tray);
                    // zpracuj odpověď serveru (JSON)..
                    // An empty body or an error reply (state 2) carries no link.
                    JsonResponse response = JsonConvert.DeserializeObject<JsonResponse>(json);
                    if (response == null || response.State != 1) { throw new InvalidDataException("Server response: " + json); }
                    string link = response.Link;
                    string responseUrl = ConfigurationManager.AppSettings["ScreenshotUrl"] + link;
                    SetClipboardResult(responseUrl);
                    return responseUrl;
                }
                return "HTTP not activated";
            }
            catch (Exception e) {
                // Callers don't await this Task, so a failed upload is reported here.
                tray.Icon = Properties.Resources.icon;
                MessageBox.Show("[!] GetImageLink exception"
                    + Environment.NewLine + e.Message);
                return e.Message;
            }
            finally {
                isProcessing = false;
            }
        }

        /// <summary>
        /// Thats it!
        /// </summary>
        private static void MakeFulscreenShotAndGetImageLink() {
            List<Bitmap> screen = Screenshot.TakeScreenshot();
            if (screen.Count == 2) {
                // udělat si new Bitmap, který bude mít velikost screen[0].Width + screen[1].Width, Math.Max(screen[0].Height, screen[1].Height);
                Bitmap newBitmap = new Bitmap(screen[0].Width + screen[1].Width, Math.Max(screen[0].Height, screen[1].Height));
                using (Graphics g = Graphics.FromImage(newBitmap))
                {
                    g.DrawImage(screen[0], 0, 0);
                    g.DrawImage(screen[1], screen[0].Width, 0);
                }
                // The Task is not awaited. The upload continues after this returns, and
                // GetImageLink reports its failure itself.
                GetImageLink(newBitmap);
            } else {
                GetImageLink(screen[0]);
            }
            
        }
        #endregion

        #region startup utils

        /// <summary>
        /// Přidá Crtl-V.cz do Windows Startup.
        /// </summary>
        public static void AddApplicationToStartup()
        {
            try {
                // kluc v registry, který není závislý na právech admina..
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true)) {
                    // The path is quoted so that a path containing spaces survives as one command.
                    // HKCU\...\Run does not need admin rights.
                    key.SetValue("PribeTec.cz", "\"" + System.Windows.Forms.Application.ExecutablePath + "\"");
                }
            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// pokud složka Documents/PribeTec.cz neexistuje, vytvořit jí.
        /// pokud soubor settings.conf ve složce neexistuje, vytvořit jej s defaultním nastavením.
        /// </summary>
        private static void CheckDocumentsForConfigFile() {
            string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string directoryPath = personalFolder + "\\PribeTec.cz";
            string filePath = personalFolder + "\\PribeTec.cz\\settings.conf";
            if (!Directory.Exists(directoryPath)) {
                try { 
                    Directory.CreateDirectory(directoryPath);
                    // This runs only when the folder is new. If the folder exists but the file
                    // does not, the else branch copies it.
                    File.Copy(Setting.DefaultSettingsPath, filePath);
                }
                catch (Exception e) {
                    MessageBox.Show("[!] CheckDocumentsForConfigFile exception"
                        + Environment.NewLine + e.Message
                        + Environment.NewLine + e.Data);
                }
            } else {
                // sloka existuje, ale soubor neexistuje..
                if (!File.Exists(filePath)) {
                    try {
                        File.Copy(Setting.DefaultSettingsPath, filePath);
                    }
                    catch (Exception e) {
                        MessageBox.Show("[!] CheckDocumentsForConfigFile exception"
                            + Environment.NewLine + e.Message
                            + Environment.NewLine + e.Data);
                    }
                }
            }
        }
        #endregion
    }
}
