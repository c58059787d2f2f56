/*
 * Runs the login window: it collects a server address, user name, password and optional two-factor
 * code, builds an AutomateAPI from them and passes that object to MainWindow when sign-in
 * succeeds. On construction it compares a built-in version number with one read from a remote text
 * file to decide whether to show the upgrade button. It also refills the server, user and token
 * from text files. On Submit, AuthAndGetToken turns the API status into a message or calls
 * TryAuth. TryAuth either saves the token and opens the main window or reveals the two-factor
 * field so the user can submit again.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CRAPV3
{
    /// <summary>
    /// Interaction logic for loginScreen.xaml
    /// </summary>
    public partial class loginScreen : Window, INotifyPropertyChanged
    {

        string serverURI;
        string userName;
        string password;
        string twoFactor;
        string token;
        AutomateAPI api;

        string tokenFile;
        string siteFile;
        string userFile;

        string messageText;
        /// <summary>
        /// Bound status text; the setter raises PropertyChanged so the view refreshes.
        /// </summary>
        public string MessageText
        {
            get { return messageText; }
            set
            {
                messageText = value;
                SetPropertyChanged("MessageText");
            }
        }

        public loginScreen()
        {
            InitializeComponent();
            Application.Current.Properties["version"] = "11";
            int localVersion = Convert.ToInt32(Application.Current.Properties["version"]);
            // The version is stored as a string and parsed back, so the title becomes "Login V
            // 3.0" + 11, giving "Login V 3.011".
            version.Title = "Login V 3.0" + localVersion;
            // GetCurrentVersion yields 0 on any failure, so the upgrade button appears only when
            // the server reports a number above 11.
            int currentVersion = GetCurrentVersion();
            if (localVersion < currentVersion)
            {
                upgradeButton.Visibility = Visibility.Visible;
            }

            DataContext = this;
            // Assigns the backing field directly, so no change notification is raised here.
            messageText = "Enter Credentials";
            // These are relative names, resolved against the process working directory.
            tokenFile = "token.txt";
            siteFile = "site.txt";
            userFile = "user.txt";

            ServerURL.Text = readFile(siteFile);
            // If no token file exists, this is an empty string, and that is what AutomateAPI later
            // receives.
            token = readFile(tokenFile);
            ServerUsername.Text = readFile(userFile);

            // Kept hidden until TryAuth finds that two-factor authentication is required.
            twoFactorLabel.Visibility = Visibility.Hidden;
            twoFactorKey.Visibility = Visibility.Hidden;

            if (Debugger.IsAttached)
            {
                ServerURL.Text = "https://rmm.example";
                ServerUsername.Text = "demo.user";
                ServerPassword.Password = "<password>";
                twoFactorKey.Text = "<2fa-code>";
            }

        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the download address through explorer.exe, then closes the login window.
            var link = new ProcessStartInfo("explorer.exe", "https://www.utilities.example/downloads/CRAPV3.zip");
            var process = new Process();
            process.StartInfo = link;
            process.Start();
            e.Handled = true;
            Close();
        }

        private int GetCurrentVersion()
        {
            try
            {
                var client = new RestSharp.RestClient("https://www.utilities.example/CRAP/version.txt");
                // A version server that never answers must not keep the login window from opening.
                client.Timeout = 5000;
                var request = new RestSharp.RestRequest(RestSharp.Method.GET);
                RestSharp.IRestResponse response = client.Execute(request);
                Console.WriteLine(response.Content);
                if (response.StatusCode != HttpStatusCode.NotFound)
                {
                    // Keeps only the digit characters and parses them, so "v12\n" becomes 12. A
                    // body with no digits makes Convert.ToInt32 throw, which the catch turns into
                    // 0.
                    return (Convert.ToInt32(new string(response.Content.Where(x => char.IsDigit(x)).ToArray())));
                }
                else { return 0; }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static void StopWaitCursor()
        {
            // Dispatcher.Invoke sets the cursor on the UI thread; null clears the override and
            // restores the normal cursor.
            System.Windows.Application.Current.Dispatcher.Invoke(
                new System.Action(delegate () { System.Windows.Input.Mouse.OverrideCursor = null; }));
        }

        private static void StartWaitCursor()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
                new System.Action(delegate () { System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait; }));
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Authentication runs synchronously inside this handler, so the window stays blocked
            // under the wait cursor until it finishes.
            StartWaitCursor();
            // Caching happens before validation, so a filled-in server or user is saved even when
            // the password is missing.
            Cache_Login_Screen_Information();
            if (ServerURL.Text == "" || ServerUsername.Text == "" || ServerPassword.Password == "")
            {
                SetMessage("Credentials Incomplete");
           }
            else
            {
                SetMessage("Authenticating");
                AuthAndGetToken();

            }

            StopWaitCursor();
        }

        private void AuthAndGetToken()
        {
            serverURI = ServerURL.Text;
            userName = ServerUsername.Text;
            password = ServerPassword.Password;
            twoFactor = twoFactorKey.Text;

            // status and token are read right after construction, with no further call to the API.
            api = new AutomateAPI(serverURI, userName, password, twoFactor, token);
             
            // On OK, TryAuth runs whether or not a token came back.
            if (api.status == HttpStatusCode.OK)
            {
                if (api.token != null)
                {
                    TryAuth();
                    return;
                }
            }
            if (api.status == HttpStatusCode.OK)
            {
                if (api.token == null)
                {
                    TryAuth();
                    return;
                } 
            }
            // This is reached only when the status is not OK.
            if (api.status == HttpStatusCode.Locked)
            {
                SetMessage("Account locked.");
            }
            else if (api.status == HttpStatusCode.Unauthorized)
            {
                SetMessage("Unathorized. Try again.");

            }
            else if (api.token == null)
            {
                // Reached for any status other than OK, Locked or Unauthorized when no token came
                // back.
                SetMessage("No response. Try again.");

            }
            else
            {
                SetMessage(api.status.ToString());
            }
        }

        private void TryAuth()
        {
            // When neither flag is set, the token is saved and the main window opens. Otherwise
            // the code field is shown, and the next Submit sends whatever is typed there.
            if (!api.AuthenticationInfo.IsInternalTwoFactorRequired && !api.AuthenticationInfo.IsTwoFactorRequired)
            {
                // Overwrites token.txt; the constructor reads it back on the next start.
                File.WriteAllText(tokenFile, api.token);
                OpenMainWindowCloseLoginWindow();

            }
            else if (api.AuthenticationInfo.IsInternalTwoFactorRequired || api.AuthenticationInfo.IsTwoFactorRequired)
            {
                twoFactorLabel.Visibility = Visibility.Visible;
                twoFactorKey.Visibility = Visibility.Visible;
                SetMessage("Enter 2FA Code");

            }
        }

        private void Cache_Login_Screen_Information()
        {
            // An empty field leaves the earlier cached file unchanged.
            if (!string.IsNullOrEmpty(ServerURL.Text))
            {
                File.WriteAllText(siteFile, ServerURL.Text);
            }
            if (!string.IsNullOrEmpty(ServerUsername.Text))
            {
                File.WriteAllText(userFile, ServerUsername.Text);

            }
        }


        string readFile(string fileName)
        {
            string output = "";
            if (File.Exists(fileName))
            {
                // Returns the text untrimmed, so any trailing newline in the file ends up in the
                // textbox or token.
                output = File.ReadAllText(fileName);
            }
            return output;
        }


        private void SetMessage(string message)
        {
            // Does the same as the MessageText setter.
            messageText = message;
            SetPropertyChanged("MessageText");
        }

        private void OpenMainWindowCloseLoginWindow()
        {
            MainWindow main = new MainWindow(api);
            main.Show();
            // Hides rather than closes, so this window instance stays alive while MainWindow is
            // open.
            this.Hide();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void SetPropertyChanged(string propertyName)
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

       }
    }
}
