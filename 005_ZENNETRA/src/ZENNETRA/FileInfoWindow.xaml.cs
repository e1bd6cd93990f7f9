/*
 * Lets the user query one file path on several machines at once and shows one grid row per
 * machine. The fetch button builds a SessionList of GetFileInfo jobs, one per server name, each
 * tied to its own result row; the jobs report back through the IGetFileInfo callbacks, which
 * update that row on the UI thread, and ISessionList.Finished resets the button. After each
 * success, equal values within each colored column get the same color, so machines that differ
 * stand out. The button caption doubles as the fetch or cancel state, and the shared
 * cynotor.ng.synchronization lock guards starting, cancelling and result updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZENNETRA.Data;
using System.Windows.Media;
using System.Collections;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Zennetra.Session;
using System.Collections.ObjectModel;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for FileInfoWindow.xaml
    /// </summary>
    public partial class FileInfoWindow : MetroWindow, ISessionList, IGetFileInfo
    {
        /// <summary>
        /// Session for the current fetch; a new one replaces it on each fetch, and it is cancelled
        /// by the button or when the window closes.
        /// </summary>
        private SessionList s;

        
        private  ObservableCollection<FileInfoResult> Results
        {
            get { return results; }
            
        }

        /// <summary>
        /// Machine names to query; each must match a Name in MachineFolder.Instance.Machines, or
        /// First throws when the fetch starts.
        /// </summary>
        public List<String> Servers = new List<String>();
        private ObservableCollection<FileInfoResult> results = new ObservableCollection<FileInfoResult>();

        /// <summary>
        /// One color per server added, in insertion order and never cleared; UpdateColors indexes
        /// it by the order in which distinct values first appear, and that count never exceeds the
        /// number of rows.
        /// </summary>
        private readonly ArrayList cColors = new ArrayList();
        
        public FileInfoWindow()
        {
            InitializeComponent();
            // The grid binds to the same collection that the fetch fills, so rows added to results
            // appear without rebinding.
            FileInfoGrid.ItemsSource = Results;
            
        }

        private void FetchFileinfoButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to do without a path or at least one server; this check runs before the
            // caption test, so pressing Cancel is also ignored while the path box is empty.
            if ((FilePathTextBox.Text == "") || (Servers.Count <= 0)) return;
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    // The caption is the state: it reads "Fetch fileinfo" when idle and "Cancel"
                    // while a session runs.
                    if (FetchFileinfoButton.Content.ToString() == "Fetch fileinfo")
                    {
                        results.Clear();
                        s = new SessionList();
                        // A fixed seed yields the same color sequence on every fetch, so a given
                        // server position keeps its color.
                        var r = new Random(3124);
                        foreach (var sName in Servers)
                        {
                            // The random fraction plus the constant is wrapped by % 1.0 and
                            // scaled, giving a hue in [0, 255); e.g. Next returning 0 gives a hue
                            // of about 157.6, which ColorFromHSV turns into RGB (126, 252, 205).
                            var col = ColorFromHSV((r.Next(255)/255.0 + 0.618033988749895)%1.0*255.0, 0.5, 0.99);
                            cColors.Add(col);
                            var m = MachineFolder.Instance.Machines.First(x => x.Name == sName);
                            FileInfoResult fir = new FileInfoResult()
                            {
                                Machine = m.Name,
                                IP = m.Address,
                                Size = new FileInfoResult.ColoredProperty(),
                                Version = new FileInfoResult.ColoredProperty(),
                                DateCreated = new FileInfoResult.ColoredProperty(),
                                DateModified = new FileInfoResult.ColoredProperty(),
                                Image = FileInfoResult.StatusImages.notset
                            };
                            // The row is added before its job starts, and the same object is
                            // passed to the job as its client reference, which every callback
                            // casts back.
                            results.Add(fir);

                            GetFileInfo gfi = new GetFileInfo(fir, this)
                            {
                                NameOrIpAddress = m.Address,
                                file = FilePathTextBox.Text,
                                username = m.UserName,
                            };
                            // Stored passwords are decrypted only when non-empty; a null or empty
                            // value is passed through unchanged.
                            gfi.password = (!String.IsNullOrEmpty(m.Password)) ? CSBase.Crypto.QDecryptAES(m.Password) : m.Password;

                            s.Add(gfi);
                        }
                        s.start("FileInfoSession", 10, this);
                        FetchFileinfoButton.Content = "Cancel";
                        
                    }
                    else
                    {
                        // Cancelling resets the caption at once instead of waiting for Finished,
                        // which sets the same text again.
                        s.cancel();
                        App.ExecuteOrInvoke(() => { FetchFileinfoButton.Content = "Fetch fileinfo"; });
                    }
                }
            }
        }

        void ISessionList.Finished(Object ClientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
                // BeginInvoke queues the caption change onto the window's UI thread without
                // blocking the caller, and takes the shared lock there.
                Dispatcher.BeginInvoke((Action)delegate()
                {
                    lock (cynotor.ng.synchronization)
                    {
                        using (CLogTrace.FunctionEntry())
                        {
                            FetchFileinfoButton.Content = "Fetch fileinfo";
                        }
                    }
                });
            }
        }
        void IGetFileInfo.Status(Object ClientReference, Status status)
        {
            using (CLogTrace.FunctionEntry())
            {
                var fir = ClientReference as FileInfoResult;
                SetStatus(fir, status);
            }
        }
        private void SetStatus(FileInfoResult fir, Status status)
        {
            App.ExecuteOrInvoke(() => 
            { 
                fir.Status = status.status;
                // Only these four status strings change the icon; any other text updates Status
                // but keeps the previous image.
                switch (status.status)
                {
                    case "Pinging":
                    case "Mapping drive":
                        fir.Image = FileInfoResult.StatusImages.busy;
                        break;
                    case "Cancelled":
                    case "Finished":
                        fir.Image = FileInfoResult.StatusImages.check;
                        break;
                }
            });
        }
        void IGetFileInfo.Error(Object ClientReference, String error)
        {
            var fir = ClientReference as FileInfoResult;
            App.ExecuteOrInvoke(() =>
            {
                // The error text replaces the status and the close icon marks the row as failed.
                fir.Status = error;
                fir.Image = FileInfoResult.StatusImages.close;
            });
        }
        void IGetFileInfo.Success(Object ClientReference, FileInfoEx result)
        {
            var fir = ClientReference as FileInfoResult;
            lock (cynotor.ng.synchronization)
            {
                App.ExecuteOrInvoke(() =>
                {
                    fir.IP = result.ip;
                    fir.Size.Value = result.info.Length.ToString();
                    fir.Version.Value = result.version;
                    fir.DateCreated.Value = result.info.CreationTime.ToString();
                    fir.DateModified.Value = result.info.LastWriteTime.ToString();
                    // Colors are recomputed across all rows after each result, since a new value
                    // can change which rows match.
                    UpdateColors();
                });
            }
        }
        private void UpdateColors()
        {
            // Reads the property list from the first row's type; every row here is created as a
            // FileInfoResult, so all share it.
            var types = Results.ElementAt(0).GetType();
            var properties = types.GetProperties();
            foreach (var p in properties)
            {
                
                if (p.PropertyType  == typeof (FileInfoResult.ColoredProperty))
                {
                    
                    // Distinct values in first-seen order; a value's index picks its color, e.g.
                    // sizes "10", "20", "10" get cColors[0], cColors[1], cColors[0].
                    var values = new ArrayList();
                    for (var index = 0; index < Results.Count;index++)
                    {

                        var cp =(FileInfoResult.ColoredProperty) p.GetValue(Results.ElementAt(index));
                        // Rows still without a value keep their current brush.
                        if (cp.Value != null)
                        {
                            var i = values.IndexOf(cp.Value);
                            if (i >= 0)
                            {
                                cp.Color = new SolidColorBrush((Color)cColors[i]);
                            }
                            else
                            {
                                values.Add(cp.Value);
                                cp.Color =new SolidColorBrush((Color)cColors[values.Count-1]);
                            }
                            // Freezing makes the brush immutable, so WPF can share it across
                            // threads.
                            cp.Color.Freeze();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// HSV-to-RGB conversion with hue in degrees and saturation and value in [0, 1]: hi picks
        /// the 60-degree sector, f the position within it, and the switch orders v, p, q and t per
        /// sector; Convert.ToByte rounds each channel to the nearest byte.
        /// </summary>
        private static Color ColorFromHSV(double hue, double saturation, double value)
        {
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            byte v = Convert.ToByte(value);
            byte p = Convert.ToByte(value * (1 - saturation));
            byte q = Convert.ToByte(value * (1 - (f * saturation)));
            byte t = Convert.ToByte(value * (1 - ((1 - f) * saturation)));

            switch (hi)
            {
                case 0:
                    return Color.FromArgb(255, v, t, p);
                case 1:
                    return Color.FromArgb(255, q, v, p);
                case 2:
                    return Color.FromArgb(255, p, v, t);
                case 3:
                    return Color.FromArgb(255, p, q, v);
                case 4:
                    return Color.FromArgb(255, t, p, v);
                default:
                    return Color.FromArgb(255, v, p, q);
            }
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            // Cancels only when a session exists and a GetFileInfo job is still listed in
            // ThreadsThatAreBusy.BusyThreads; otherwise closing needs no cleanup.
            if (s == null || ThreadsThatAreBusy.BusyThreads.Count(x => x.GetType() == typeof (GetFileInfo)) <=0) return;
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry())
                {
                    s.cancel();
                }
            }
        }
    }
}
