using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace CRAPV3
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static bool displayedIgnoreList = false;
        private bool useIgnoreList = true;
        private AutomateAPI api;
        /// <summary>
        /// These start as empty lists so that Show Missing Only and Export can call Count() before
        /// any comparison has run.
        /// </summary>
        private IEnumerable<AutomateAPI.Software> SoftwareNotMatchingInOld = new List<AutomateAPI.Software>();
        private IEnumerable<AutomateAPI.Software> SoftwareNotMatchingInNew = new List<AutomateAPI.Software>();

        private IEnumerable<AutomateAPI.Software> matchingBoth = new List<AutomateAPI.Software>();
        List<AutomateAPI.Printers> oldPrinterList = new List<AutomateAPI.Printers>();
        List<AutomateAPI.Printers> newPrinterList = new List<AutomateAPI.Printers>();
        public MainWindow(AutomateAPI API)
        {
            InitializeComponent();
            api = API;

            if (System.Diagnostics.Debugger.IsAttached)
            {
                OriginalComputer.Text = "4699";
                NewComputer.Text = "3485";
            }
            // Application.Current.Properties["version"] must be set before this window is
            // constructed, or ToString() throws here.
            LoginVersion.Title = "Login V 3.0" + Application.Current.Properties["version"].ToString();
        }
        private void btnCompare(object sender, RoutedEventArgs e)
        {
            StartWaitCursor();
            var matchedPrinters = new List<printerNames>();
            // Both IDs must be integer text, or neither comparison starts.
            if (!int.TryParse(OriginalComputer.Text, out var originalComputerID) || !int.TryParse(NewComputer.Text, out var newComputerId))
            {
                StopWaitCursor();
                MessageBox.Show("Computer IDs must be numbers.");
                return;
            }

            // Software is compared before printers. Each method catches its own exceptions, so a
            // software failure still lets the printer grid fill.
            CompareSoftware(originalComputerID, newComputerId);

            ComparePrinters(matchedPrinters, originalComputerID, newComputerId);
            StopWaitCursor();
        }
        private static void StopWaitCursor()
        {
            // Dispatcher.Invoke runs the change synchronously. The comparison also runs on the UI
            // thread, so the wait cursor stays until StopWaitCursor clears the override.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Mouse.OverrideCursor = null;
            }));
        }
        private static void StartWaitCursor()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }));
        }
        /// <summary>
        /// This method is used to compare printers.  We do this by getting the printers from the old and 
        /// new computers, then do some stuff to figure out what printers are different.  
        /// </summary>
        /// <param name="matchedPrinters"></param>
        /// <param name="originalComputerID"></param>
        /// <param name="newComputerId"></param>
        private void ComparePrinters(List<printerNames> matchedPrinters, int originalComputerID, int newComputerId)
        {
            try
            {
                // The printer lists are kept in fields because Export later appends the old
                // machine's printer names.
                oldPrinterList = api.GetPrinters(originalComputerID);
                newPrinterList = api.GetPrinters(newComputerId);
                List<PrinterMatchList> matchingPrinterItems = new List<PrinterMatchList>();

                // Printers match only on exact, case-sensitive Name equality. Unlike software, no
                // ignore list or duplicate removal is applied, so a name listed twice on one
                // machine gives two rows.
                var notMatchingInPrinterOld = oldPrinterList.Where(p => !newPrinterList.Any(x => x.Name == p.Name));
                var notMatchingInPrinterNew = newPrinterList.Where(p => !oldPrinterList.Any(x => x.Name == p.Name));
                // Matching rows take their names from the new machine's list. Example: old {A, B},
                // new {B, C} gives rows (A, ""), ("", C), (B, B).
                var matchingBothPrinters = newPrinterList.Where(p => oldPrinterList.Any(x => x.Name == p.Name));

                foreach (var printer in notMatchingInPrinterOld)
                {
                    matchingPrinterItems.Add(new PrinterMatchList() { OriginalPrinter = printer.Name, NewPrinter = "" });
                }
                foreach (var printer in notMatchingInPrinterNew)
                {
                    matchingPrinterItems.Add(new PrinterMatchList() { OriginalPrinter = "", NewPrinter = printer.Name });
                }
                foreach (var printer in matchingBothPrinters)
                {
                    matchingPrinterItems.Add(new PrinterMatchList { OriginalPrinter = printer.Name, NewPrinter = printer.Name });
                }

                PrinterList.ItemsSource = matchingPrinterItems;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in compare printers. Ex = " + ex.Message);
            }

        }
        /// <summary>
        /// This is the main comparison method for software.  It calls the setup for doing the matching lists and actually does
        /// the matching.  
        /// </summary>
        /// <param name="originalComputerID"></param>
        /// <param name="newComputerId"></param>

        private void CompareSoftware(int originalComputerID, int newComputerId)
        {
            try
            {
                List<AutomateAPI.Software> oldSoftwareList = api.GetSoftware(originalComputerID);

                // The status checked below comes from this call for the original machine. The new
                // machine's software is only fetched when it reports OK or 0.
                api.doApiCall($"/cwa/api/v1/computers/{originalComputerID}/software");
                string relativeUrl = $"/cwa/api/v1/computers/{originalComputerID}/software";   // should always be valid
                AutomateAPI.Software data = new AutomateAPI.Software(ref api, relativeUrl);
                data.deserialize();

                if (api.status == System.Net.HttpStatusCode.OK || api.status == 0)
                {
                    List<AutomateAPI.Software> newSoftwareList = api.GetSoftware(newComputerId);
                    CompareSoftware(oldSoftwareList, newSoftwareList);
                }
                else
                {
                    // On a failed status the software grid keeps whatever it showed before.
                    MessageBox.Show($"Error ={api.status}");
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show("Error in CompareSoftware. Ex = " + ex.Message);
            }

        }
        /// <summary>
        /// This is the main method to create the lists of matching software for both machines.  
        /// 1.  Remove any items that are in the ignore file.
        /// 2.  Only return non-duplicate items in the list.
        /// Ignoring duplicates is extremely important for these lists.  The automate API sometimes shows a Display/Display item
        /// installed, so removing duplicates is important.
        /// </summary>
        /// <param name="oldSoftwareList"></param>
        /// <param name="newSoftwareList"></param>

        private void CompareSoftware(List<AutomateAPI.Software> oldSoftwareList, List<AutomateAPI.Software> newSoftwareList)
        {
            try
            {
                List<SoftwareMatchList> matchingItems = new List<SoftwareMatchList>();

                DoMatchingIntoLists(oldSoftwareList, newSoftwareList, out SoftwareNotMatchingInOld, out SoftwareNotMatchingInNew, out matchingBoth);
                CombineMatchingItems(matchingItems, SoftwareNotMatchingInOld, SoftwareNotMatchingInNew, matchingBoth);
                
                    // An empty result leaves the previous grid contents in place and shows the
                    // list counts instead.
                    if (matchingItems.Count() > 0)   
                    {
                        // Sorting by OriginalSoftware puts the new-only rows first, because their
                        // original column is "" and sorts ahead of any name.
                        SoftwareComparisonList.ItemsSource = matchingItems
                               .OrderBy(s => s.OriginalSoftware)
                               .ToList();
                    }
                else
                    {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Error in CompareSoftware \n ");
                    sb.Append($"oldSoftwareList # {oldSoftwareList.Count()} \n ");
                    sb.Append($"newSoftwareList # {newSoftwareList.Count()} \n ");
                    sb.Append($"matchingItems # {matchingItems.Count()} \n ");
                    sb.Append($"SoftwareNotMatchingInOld # {SoftwareNotMatchingInOld.Count()} \n ");
                    sb.Append($"SoftwareNotMatchingInNew # {SoftwareNotMatchingInNew.Count()} \n ");
                    sb.Append($"matchingBoth # {matchingBoth.Count()} \n ");
                    MessageBox.Show(sb.ToString());
                    }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in CompareSoftware. Ex = " + ex.Message);
            }
        }
        /// <summary>
        /// Reads the ignore list file.  The ignore list is kind of strange in that we show it once, and only once. That is because, 
        /// the software list gets a bit confused.  
        /// </summary>
        /// <param name="IgnoreSoftwarelist"></param>
        /// <returns></returns>
        private List<string> Read_Ignore_List(List<string> IgnoreSoftwarelist)
        {
            string jsonFileMainResource = "";
            string IgnoreFileName = "IgnoreFile.json";
            string ignorelocation = "";
            try
            {
                // Precedence: downloaded global text if non-empty, otherwise the local
                // IgnoreFile.json in the working directory, otherwise the embedded resource.
                if (UseGlobalIgnore.IsChecked.Value)
                {
                    GetGlobalIgnoreFile(ref jsonFileMainResource, IgnoreFileName, ref ignorelocation);
                }
                
                if (!System.IO.File.Exists(IgnoreFileName))
                {
                    // With no local file and nothing downloaded, the embedded list is what gets
                    // returned.
                    IgnoreSoftwarelist = JsonConvert.DeserializeObject<List<string>>(ReadIgnoreFileResource());
                }

                if (jsonFileMainResource == "" && System.IO.File.Exists(IgnoreFileName))
                {
                    jsonFileMainResource = System.IO.File.ReadAllText(IgnoreFileName);
                    IgnoreSoftwarelist = JsonConvert.DeserializeObject<List<string>>(jsonFileMainResource);
                }
                if (jsonFileMainResource?.Length > 0)
                {
                    IgnoreSoftwarelist = JsonConvert.DeserializeObject<List<string>>(jsonFileMainResource);
                    string msg = "These are being ignored \n" + jsonFileMainResource;
                    // The static flag means the ignore list text is shown at most once per
                    // process, however many comparisons are run.
                    if (displayedIgnoreList == false)
                    {
                        MainWindow.displayedIgnoreList = true;
                        MessageBox.Show(msg);
                    }
                }
                else
                {
                    MessageBox.Show("Ignore file not found or not valid json. " + ignorelocation);
                }
                return IgnoreSoftwarelist;
            }
            catch (Exception ex)
            {
                // Any failure here, including bad JSON or a missing embedded resource, means
                // nothing is ignored.
                MessageBox.Show("Ignore file not found or not valid json. " + ignorelocation + ". Error = " + ex.Message);
                IgnoreSoftwarelist = new List<string>();
                return IgnoreSoftwarelist;
            }
        }
        /// <summary>
        /// Read the Ignore file out of resources.  This should be done when you don't have a 
        /// local version, or the global version has a problem. 
        /// </summary>
        /// <returns></returns>
        public string ReadIgnoreFileResource()
        {
            var assembly = Assembly.GetExecutingAssembly();  // from https://stackoverflow.com/questions/3314140/how-to-read-embedded-resource-text-file
            // Single throws unless exactly one embedded resource name ends with IgnoreFile.json.
            var resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith("IgnoreFile.json"));

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }

        }
        /// <summary>
        /// Reads the global ignore file.  This file allows you to have a central ignore file located somewhere on a 
        /// web server. The method
        /// 1.  Uses DNS to get the ignore file location.
        /// 2.  Creates an HTTP client
        /// 3.  Looks for the DNS name record = ignorefile
        /// 4.  Downloads the file over http, then over https if nothing was downloaded.
        /// </summary>
        /// <param name="IgnoreListSource"></param>
        /// <param name="IgnoreFileName"></param>
        /// <param name="ignorelocation"></param>
        private static void GetGlobalIgnoreFile(ref string IgnoreListSource, string IgnoreFileName, ref string ignorelocation)
        {
            IPHostEntry hostEntry = new IPHostEntry();
            using (var httpClient = new HttpClient())
            {
                try
                {
                    // The name "ignorefile" is resolved through the machine's DNS search suffixes.
                    // If that fails, hostEntry stays a fresh IPHostEntry with a null HostName, and
                    // no download is attempted.
                    hostEntry = Dns.GetHostEntry("ignorefile");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error in Global Ignore File. Please set a DNS entry of 'ignorefile' pointing to your IgnoreFile.json file. Error = " + ex.Message);
                }
                if (hostEntry.HostName != null)
                {
                    var ip = GetIPV4Only(hostEntry);
                    using (var webClient = new WebClient())
                    {
                        try
                        {
                            // The URL is built from the resolved host name, not from an IP
                            // address. ignorelocation keeps the last URL tried so the caller can
                            // report it.
                            ignorelocation = "http://" + hostEntry.HostName + "/" + IgnoreFileName;
                            IgnoreListSource = webClient.DownloadString(ignorelocation);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error in Global Ignore File. Please set a DNS entry of 'ignorefile' pointing to your IgnoreFile.json file. Error = " + ex.Message);
                        }
                        // HTTPS is only tried when the HTTP attempt left the text empty, either
                        // because the download threw or because it returned an empty body.
                        if (IgnoreListSource == "")
                        {
                            try
                            {
                                ignorelocation = "https://" + hostEntry.HostName + "/" + IgnoreFileName;
                                IgnoreListSource = webClient.DownloadString(ignorelocation);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Error in Global Ignore File. Please set a DNS entry of 'ignorefile' pointing to your IgnoreFile.json file. Error = " + ex.Message);
                            }
                        
                        }
                    }
                }
            }
        }
        /// <summary>
        //The HostEntry returns multiple adddresses.  Should be IPV4 and IPV6.  WebClient does not do well with IPV6.
        /// This is a double "lambda" style call of the IP Address array to only return the IPV4 item.
        /// I HATE LAMBDAS!
        /// </summary>
        /// <param name="hostEntry"></param>
        /// <returns></returns>
        private static IPAddress GetIPV4Only(IPHostEntry hostEntry)
        {
            // Returns null when the host has no IPv4 address.
            return hostEntry.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
        }
        /// <summary>
        /// This method does some neat stuff with Linq.
        /// 1.  Calls the remove method.
        /// 2.  Cleans up the three lists to return remove any duplicates. The Automate API sometimes shows duplicate entries for
        /// software that shows up twice.  This causes a real mess in the comparison lists if anyone uses them.
        /// 
        /// </summary>
        /// <param name="oldSoftwareList"></param>
        /// <param name="newSoftwareList"></param>
        /// <param name="notMatchingInOld"></param>
        /// <param name="notMatchingInNew"></param>
        /// <param name="matchingBoth"></param>
        private void DoMatchingIntoLists(List<AutomateAPI.Software> oldSoftwareList, List<AutomateAPI.Software> newSoftwareList, out IEnumerable<AutomateAPI.Software> notMatchingInOld, out IEnumerable<AutomateAPI.Software> notMatchingInNew, out IEnumerable<AutomateAPI.Software> matchingBoth)
        {

            // Matching is exact, case-sensitive Name equality. These queries are deferred and are
            // only evaluated when remove_duplicates calls ToList.
            notMatchingInOld = oldSoftwareList.Where(s => !newSoftwareList.Any(x => x.Name == s.Name));
            notMatchingInNew = newSoftwareList.Where(s => !oldSoftwareList.Any(x => x.Name == s.Name));
            // Matching entries come from the old machine's list.
            matchingBoth = oldSoftwareList.Where(s => newSoftwareList.Any(x => x.Name == s.Name));

            // The ignore filter runs before duplicate removal, so both filtering and grouping see
            // the raw API entries.
            if (UseIgnore.IsChecked.Value)
            {
                Remove_Ignored_Software(ref notMatchingInOld, ref notMatchingInNew, ref matchingBoth);
            }

            // After this, the three outputs are materialised lists. The fields holding them are
            // snapshots of this comparison, which Show Missing Only and Export read later.
            notMatchingInOld = remove_duplicates(notMatchingInOld);
            notMatchingInNew = remove_duplicates(notMatchingInNew);
            matchingBoth = remove_duplicates(matchingBoth);
        }

        private void Remove_Ignored_Software(ref IEnumerable<AutomateAPI.Software> oldSoftwareList, ref IEnumerable<AutomateAPI.Software> notMatchingInNew, ref IEnumerable<AutomateAPI.Software> matchingBoth)
        {
            IEnumerable<AutomateAPI.Software> immutablelist;
            List<string> IgnoreSoftwarelist = new List<string>();
            IgnoreSoftwarelist = Read_Ignore_List(IgnoreSoftwarelist);
            List<AutomateAPI.Software> setToRemove = new List<AutomateAPI.Software>();

            foreach (string s in IgnoreSoftwarelist)
            {
                AutomateAPI.Software item = new AutomateAPI.Software();
                item.Name = s;
                setToRemove.Add(item);
            }
            setToRemove = setToRemove.ToList();
            // An ignore entry hides any software whose Name contains it as a case-sensitive
            // substring. For example, an entry "Visual C++" hides every "Microsoft Visual C++ ...
            // Redistributable" row. Every software Name must be non-null here, or Contains throws.
            immutablelist = oldSoftwareList.Where(s => !setToRemove.Any(x => s.Name.Contains(x.Name)));  // This line removes the ignored items for 'not matching
            // Only this list is materialised here. The other two stay deferred, so the ignore list
            // is checked again when they are enumerated.
            oldSoftwareList = immutablelist.ToList();
            notMatchingInNew = notMatchingInNew.Where(s => !setToRemove.Any(x => s.Name.Contains(x.Name)));
            matchingBoth = matchingBoth.Where(s => !setToRemove.Any(x => s.Name.Contains(x.Name)));
        }

        private static void WriteFilesToList_ToSetupIgnoreBaselineFile(IEnumerable<AutomateAPI.Software> notMatchingInOld, IEnumerable<AutomateAPI.Software> notMatchingInNew, IEnumerable<AutomateAPI.Software> matchingBoth)
        {
            if (System.IO.File.Exists("IgnoreFile"))
            {
                System.IO.File.Delete("IgnoreFile");
            }
            IEnumerable<AutomateAPI.Software> immutablelist = notMatchingInOld.Concat(notMatchingInNew).Concat(matchingBoth);
            List<string> objectToSerialize = new List<string>();
            foreach (AutomateAPI.Software s in immutablelist)
            {
                objectToSerialize.Add(s.Name);
            }
            WriteFilesToList(JsonConvert.SerializeObject(objectToSerialize, Formatting.Indented));
        }
        public static void WriteFilesToList(string ListOfSoftware)
        {
            System.IO.File.WriteAllText("IgnoreFile.json", ListOfSoftware);
        }
        /// <summary>
        /// This remove duplicates method is important because the Automate API sometimes returns duplicates. 
        /// </summary>
        /// <param name="listToClean"></param>
        /// <returns></returns>
        private static List<AutomateAPI.Software> remove_duplicates(IEnumerable<AutomateAPI.Software> listToClean)
        {   // from https://sumtips.com/linq/how-to-remove-definitely-duplicate-records-in-linq/
            // Keeps the first entry for each Name, in order of first appearance. Example: [A, B,
            // A] becomes [A, B]. Other fields of later duplicates are dropped.
            return listToClean.GroupBy(x => x.Name)
                       .Select(g => g.First())
                       .ToList();
        }
        /// <summary>
        /// This method is to take the matching items in three lists and return a single list. 
        /// </summary>
        /// <param name="matchingItems"></param>
        /// <param name="notMatchingInOld"></param>
        /// <param name="notMatchingInNew"></param>
        /// <param name="matchingBoth"></param>
        private static void CombineMatchingItems(List<SoftwareMatchList> matchingItems, IEnumerable<AutomateAPI.Software> notMatchingInOld, IEnumerable<AutomateAPI.Software> notMatchingInNew, IEnumerable<AutomateAPI.Software> matchingBoth)
        {
            // Rows are appended, so the caller passes an empty list. One-sided rows use "" for the
            // missing column.
            foreach (var s in notMatchingInOld)
            {
                matchingItems.Add(new SoftwareMatchList() { OriginalSoftware = s.Name, NewComputerSoftware = "" });
            }
            foreach (var s in notMatchingInNew)
            {
                matchingItems.Add(new SoftwareMatchList() { OriginalSoftware = "", NewComputerSoftware = s.Name });
            }
            foreach (var s in matchingBoth)
            {
                matchingItems.Add(new SoftwareMatchList() { OriginalSoftware = s.Name, NewComputerSoftware = s.Name });
            }

        }

        public class printerNames
        {
            public string Name { get; set; }
        }

        public class SoftwareMatchList
        {
            [DisplayName("Software on Original PC")]
            public string OriginalSoftware { get; set; }
            [DisplayName("Software on New PC")]
            public string NewComputerSoftware { get; set; }
        }

        public class PrinterMatchList
        {
            public string OriginalPrinter { get; set; }
            public string NewPrinter { get; set; }
        }
        public class Item
        {
            public string Name { get; set; }
        }
        public bool UseIgnoreList { get => useIgnoreList; set => useIgnoreList = value; }
        /// <summary>
        /// Close the application when user closes the main window.   
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Shutdown ends the process even if other windows are still open.
            Application.Current.Shutdown();

        }
        /// <summary>
        /// https://stackoverflow.com/questions/5010585/datagrid-errors-generating-column-names
        /// Allows DataGrid to display DisplayName for names
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            PropertyDescriptor pd = e.PropertyDescriptor as PropertyDescriptor;
            if (pd != null)
            {
                e.Column.Header = pd.DisplayName ?? pd.Name;
            }
        }
        private void Filter_Click(object sender, RoutedEventArgs e)
        {
        }
        private void btnOpenModal_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow settingsWindow = new SettingsWindow
            {
                Owner = this
            };
            settingsWindow.ShowDialog();
        }
        private void bnt_ShowMissingOnly(object sender, RoutedEventArgs e)
        {
            // This uses the snapshot from the last comparison, already filtered by the ignore list
            // and de-duplicated. With no snapshot the grid is left unchanged.
            var listcount = SoftwareNotMatchingInOld.Count();
            if (listcount > 0) // Don't do anything if there is no list to show.  
            {
                List<SoftwareMatchList> matchingItems = new List<SoftwareMatchList>();
                foreach (var s in SoftwareNotMatchingInOld)
                {
                    // The new column is filled with "missing" instead of "", so the exported CSV
                    // shows the gap explicitly.
                    matchingItems.Add(new SoftwareMatchList() { OriginalSoftware = s.Name, NewComputerSoftware = "missing" });
                }
                SoftwareComparisonList.ItemsSource = matchingItems;
            }
        }
        public async void btn_Export_Click(object sender, RoutedEventArgs e)
        {
            // Export only runs when the last comparison found software missing on the new machine.
            // Otherwise the click does nothing.
            if (SoftwareNotMatchingInOld.Count() > 0)
            {
                try
                {
                    // A partial selection exports only the selected cells. With no selection, the
                    // whole grid is copied.
                    if (SoftwareComparisonList.SelectedCells.Count() == 0)
                    {
                        SoftwareComparisonList.SelectAllCells();
                    }
                    SoftwareComparisonList.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                    // The copy goes through the system clipboard, replacing what the user had
                    // there. The CSV text is then read back from it.
                    ApplicationCommands.Copy.Execute(null, SoftwareComparisonList);
                    SoftwareComparisonList.UnselectAllCells();
                    var result = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);

                    StringBuilder sb = new StringBuilder();
                    sb.Append(result);
                    // Old printer names follow the software CSV, one per line and without quoting.
                    // New printers are not included.
                    sb.Append("Old Printers \n");
                    foreach (var item in oldPrinterList)
                    {
                        sb.Append(item.Name + "\n");
                    }

                    await SaveFile(sb.ToString());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error writing file. Ex = " + ex.Message);
                }
            }
        }

        private static async Task SaveFile(string result)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Export to csv";
            saveFileDialog.Filter = "csv |*.csv";
            // The dialog result is not checked. A cancelled dialog leaves FileName empty, so
            // nothing is written.
            saveFileDialog.ShowDialog();
            if (saveFileDialog.FileName != "")
            {
                await System.IO.File.WriteAllTextAsync(saveFileDialog.FileName, result);

                // Notepad is opened on the written file straight away.
                System.Diagnostics.Process.Start("notepad.exe", saveFileDialog.FileName);
            }
        }
        /// <summary>
        /// This is a not used anymore.
        /// </summary>
        /// <returns></returns>
        private string GetMissingSoftwareOnly()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (var s in SoftwareNotMatchingInOld)
                {
                    sb.Append(s.Name + ",\n");
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error = " + ex.Message);
            }
            return "Error";
        }
    }
}
