/*
 * Tracks one machine's file-copy run for display. It holds the machine name, overall progress,
 * final status text, message list size, a per-file FileCopyStatus collection, ImageMessage entries
 * and a status image. Each public property setter raises PropertyChanged with its own name. The
 * constructor sets only the machine, IP, image and overall status. Status and Messages stay null
 * until assigned, so code must assign a collection before adding to it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ZENNETRA.kernel.Connections;

namespace ZENNETRA.Data
{
    public class MachineFileCopyStatus : INotifyPropertyChanged
    {
        private string machine;
        private string ip;
        /// <summary>
        /// This is a public field, so assigning it raises no PropertyChanged; ip has no property at
        /// all.
        /// </summary>
        public FileSessionStatus overallstatus;
        private double overallprogress;

        private ObservableCollection<FileCopyStatus> status;
        private ObservableCollection<ImageMessage> messages;
        public event PropertyChangedEventHandler PropertyChanged;
        private double messagelistsize;
        private string finalstatus;
        private StatusImages image;

        /// <summary>
        /// Writes the backing fields directly, so no notifications fire during construction.
        /// </summary>
        public MachineFileCopyStatus(string Machine, string IP,  StatusImages Image, FileSessionStatus Overallstatus)
        {
            machine = Machine;
            ip = IP;            
            image = Image;
            overallstatus = Overallstatus;

        }

        
        
        public string Machine
        {
            get { return machine; }
            set {machine = value; OnPropertyChanged("Machine");}
        }
        public double OverallProgress
        {
            get { return overallprogress; }
            set { overallprogress = value; OnPropertyChanged("OverallProgress"); }
        }
        public string FinalStatus
        {
            get { return finalstatus; }
            set { finalstatus = value; OnPropertyChanged("FinalStatus"); }
        }

        public double MessageListSize
        {
            get { return messagelistsize; }
            set { messagelistsize = value; OnPropertyChanged("MessageListSize"); }
        }
        /// <summary>
        /// Assigning a new collection raises "Status"; adding to or removing from the current one
        /// is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<FileCopyStatus> Status
        {
            get { return status; }
            set { status = value; OnPropertyChanged("Status"); }
        }
        public ObservableCollection<ImageMessage> Messages
        {
            get { return messages; }
            set { messages = value; OnPropertyChanged("Messages"); }
        }

        public StatusImages Image
        {
            get { return image; }
            set { image = value; OnPropertyChanged("Image"); }
        }
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Adds workstation to the four values the other status enums share; notset, the first
        /// value, is the default.
        /// </summary>
        public enum StatusImages
        {
            notset,
            check,
            close,
            busy,
            workstation
        }
    }
}
