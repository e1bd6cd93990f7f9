/*
 * Holds one machine's answer to a file-information query, meant for data binding. It carries the
 * machine name, IP, status text, a status image, and four coloured values: size, version, created
 * date and modified date. Every public setter stores its value and then raises PropertyChanged
 * with the property's own name, so a bound view reads the new value. Each coloured value is a
 * separate ColoredProperty object that raises its own notifications. Replacing Size and editing
 * Size.Value therefore notify different listeners. Instances sort by machine name.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace ZENNETRA.Data
{
    public class FileInfoResult : IComparable, INotifyPropertyChanged
    {
        private string machine;
        private string ip;        
        private string status;
        private StatusImages image;


        private ColoredProperty size;
        private ColoredProperty version;
        private ColoredProperty datecreated;                
        private ColoredProperty datemodified;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Status
        {
            get { return status; }
            set { status = value; OnPropertyChanged("Status"); }
        }
        public StatusImages Image
        {
            get { return image; }
            set { image = value; OnPropertyChanged("Image"); }
        }        

        public string Machine
        {
            get { return machine; }
            set { machine = value; OnPropertyChanged("Machine"); }
        }
        public string IP
        {
            get { return ip; }
            set { ip = value; OnPropertyChanged("IP"); }
        }

        public ColoredProperty Size
        {
            get { return size; }
            set { size = value; OnPropertyChanged("Size"); }
        }

        public ColoredProperty Version
        {
            get { return version; }
            set { version = value; OnPropertyChanged("Version"); }
        }
        public ColoredProperty DateCreated
        {
            get { return datecreated; }
            set { datecreated = value; OnPropertyChanged("DateCreated"); }
        }

        public ColoredProperty DateModified
        {
            get { return datemodified; }
            set { datemodified = value; OnPropertyChanged("DateModified"); }
        }
        
        /// <summary>
        /// Sorts by the Machine strings with string.CompareTo, which follows the current culture. A
        /// null argument returns 1, so null sorts before any result. Any object that is not a
        /// FileInfoResult throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            FileInfoResult otherResult = obj as FileInfoResult;
            if (otherResult != null)
                return Machine.CompareTo(otherResult.Machine);
            else
                throw new ArgumentException("");
        }

        /// <summary>
        /// Raises the event only when a handler is subscribed. Setters call this after assigning,
        /// and they raise it even when the new value equals the old one.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// notset comes first, so it is the default, and a new instance reports notset until Image
        /// is assigned.
        /// </summary>
        public enum StatusImages
        {
            notset,
            check,
            close,
            busy
        }

        /// <summary>
        /// A text with its brush, so a view can colour each value on its own, for example when one
        /// machine's version differs from the others.
        /// </summary>
        public class ColoredProperty : INotifyPropertyChanged
        {
            /// <summary>
            /// These private auto-properties back the public ones. In the Value setter below, the
            /// parameter hides this member, which is why the assignment is written as this.value.
            /// </summary>
            private string value { get; set; }
            private SolidColorBrush color { get; set; }

            public string Value
            {
                get { return value; }
                set { this.value = value; OnPropertyChanged("Value"); }
            }
            public SolidColorBrush Color
            {
                get { return color; }
                set { color = value; OnPropertyChanged("Color"); }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

    }
    
    
}
